using System;
using SQLite;

namespace BridaVan.Quarivan.FlashCards.Models
{
    /// <summary>
    /// One word of a flash card's answer; Index orders the words within the card.
    /// </summary>
    public class Word
    {
        #region Properties

        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public Guid ChapterId { get; set; }

        [Indexed]
        public Guid DeckId { get; set; }

        public Guid FlashCardId { get; set; }

        public int Index { get; set; }

        public string Target { get; set; }

        public string Native { get; set; }

        #endregion Properties
    }
}
