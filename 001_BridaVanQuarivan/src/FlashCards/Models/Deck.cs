using System;
using BridaVan.Quarivan.FlashCards.Enums;
using SQLite;

namespace BridaVan.Quarivan.FlashCards.Models
{
    /// <summary>
    /// A deck of flash cards in a chapter. Container is the media folder that holds its cards'
    /// audio.
    /// </summary>
    public class Deck
    {
        #region Properties

        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public Guid ChapterId { get; set; }

        public int Index { get; set; }

        public string Container { get; set; }

        /// <summary>
        /// Set from the opened decks and the bookmark when the decks are listed; not stored.
        /// </summary>
        [Ignore]
        public DeckStatus Status { get; set; }

        #endregion Properties
    }
}
