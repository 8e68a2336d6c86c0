using System;
using SQLite;

namespace BridaVan.Quarivan.FlashCards.Models
{
    /// <summary>
    /// One row per chapter; Version records which server version of decks, cards, words and audio
    /// is stored, and names the local audio folder.
    /// </summary>
    public class FlashCardChapter
    {
        #region Properties

        [PrimaryKey]
        public Guid Id { get; set; }

        public int Version { get; set; }

        #endregion Properties
    }
}
