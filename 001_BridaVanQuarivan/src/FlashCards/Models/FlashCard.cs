using System;
using SQLite;

namespace BridaVan.Quarivan.FlashCards.Models
{
    /// <summary>
    /// One card of a deck: the prompt spoken to the learner and the audio file of the answer.
    /// Index is 1-based within the deck.
    /// </summary>
    public class FlashCard
    {
        #region Properties

        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public Guid ChapterId { get; set; }

        [Indexed]
        public Guid DeckId { get; set; }

        public int Index { get; set; }

        public string File { get; set; }

        /// <summary>
        /// The prompt that DeviceSpeech.Ask speaks.
        /// </summary>
        public string Text { get; set; }

        #endregion Properties
    }
}
