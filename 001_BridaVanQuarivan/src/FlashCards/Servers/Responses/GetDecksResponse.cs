/*
 * Carries a chapter's deck list and a server error text, with Decks defaulting to an empty list
 * when the JSON omits it.
 */
using System.Collections.Generic;
using BridaVan.Quarivan.FlashCards.Models;

namespace BridaVan.Quarivan.FlashCards.Servers.Responses
{
    public class GetDecksResponse
    {
        public List<Deck> Decks { get; set; }
        public string Error { get; set; }

        public GetDecksResponse()
        {
            Decks = new List<Deck>();
        }
    }
}
