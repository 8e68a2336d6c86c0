/*
 * Carries a full chapter: the chapter record with its version, plus decks, cards and words; only
 * the three lists get defaults.
 */
using System.Collections.Generic;
using BridaVan.Quarivan.FlashCards.Models;

namespace BridaVan.Quarivan.FlashCards.Servers.Responses
{
    public class GetFlashCardsResponse
    {
        public FlashCardChapter FlashCardChapter { get; set; }
        public List<FlashCard> FlashCards { get; set; }
        public List<Deck> Decks { get; set; }
        public List<Word> Words { get; set; }
        public string Error { get; set; }

        public GetFlashCardsResponse()
        {
            FlashCards = new List<FlashCard>();
            Decks = new List<Deck>();
            Words = new List<Word>();
        }
    }
}
