/*
 * Carries one deck's cards and words plus a server error text, and the list defaults keep Words
 * and FlashCards as empty lists when the JSON leaves them out.
 */
using System.Collections.Generic;
using BridaVan.Quarivan.FlashCards.Models;

namespace BridaVan.Quarivan.FlashCards.Servers.Responses
{
    public class GetDeckResponse
    {
        public List<Word> Words { get; set; }
        public List<FlashCard> FlashCards { get; set; }
        public string Error { get; set; }

        public GetDeckResponse()
        {
            Words = new List<Word>();
            FlashCards = new List<FlashCard>();
        }
    }
}
