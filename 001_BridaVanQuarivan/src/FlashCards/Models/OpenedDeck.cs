using System;
using SQLite;

namespace BridaVan.Quarivan.FlashCards.Models
{
    /// <summary>
    /// A deck the learner has opened; ID is the deck's id, so a deck is recorded once.
    /// </summary>
    public class OpenedDeck
    {
        #region Properties

        [PrimaryKey]
        public Guid ID { get; set; }

        [Indexed]
        public Guid ChapterId { get; set; }

        #endregion Properties
    }
}
