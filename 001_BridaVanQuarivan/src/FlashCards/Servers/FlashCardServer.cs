/*
 * Fetches flash-card data over HTTP: a whole chapter checked against a local version, a chapter's
 * deck list, or one deck's cards and words. Each method builds a URL under the base address, sends
 * a GET with a new HttpClient and reads the body as text. A non-success status throws with the
 * body as the message; a body that deserializes to null or carries a non-blank Error also throws,
 * so callers either get a result or catch an exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BridaVan.Quarivan.FlashCards.Models;
using BridaVan.Quarivan.FlashCards.Servers.Responses;
using Newtonsoft.Json;
using BridaVan.Quarivan.Shared.Models;

namespace BridaVan.Quarivan.FlashCards.Servers
{
    public class FlashCardServer
    {
        private readonly string _baseUrl = DataStorage.Server("https://lessons-v4.example/api/FlashCards");

        public async Task<GetFlashCardsResponse> GetChapter(FlashCardChapter chapter)
        {
            // The local version travels in the path; Download treats a reply carrying the same
            // version as meaning the stored data can be kept.
            var url = $"{_baseUrl}/Chapters/{chapter.Id}/version/{chapter.Version}";

            HttpResponseMessage response;
            using (var client = new HttpClient())
            {
                response = await client.GetAsync(url);
            }

            // The body is read before the status check so a failed request's body becomes the
            // exception message.
            var json = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(json);
            }

            var result = JsonConvert.DeserializeObject<GetFlashCardsResponse>(json);
            // An empty body or a JSON null deserializes to null, which is turned into an exception
            // here instead of being returned.
            if (result == null)
            {
                throw new Exception("response is null");
            }

            if (!string.IsNullOrWhiteSpace(result.Error))
            {
                throw new Exception(result.Error);
            }
            return result;
        }

        public async Task<List<Deck>> GetDecks(Chapter chapter)
        {
            var url = $"{_baseUrl}/Chapters/{chapter.Id}/Decks";

            HttpResponseMessage response;
            using (var client = new HttpClient())
            {
                response = await client.GetAsync(url);
            }

            var json = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(json);
            }

            var result = JsonConvert.DeserializeObject<GetDecksResponse>(json);
            if (result == null)
            {
                throw new Exception("response is null");
            }

            if (!string.IsNullOrWhiteSpace(result.Error))
            {
                throw new Exception(result.Error);
            }
            // Only the deck list is returned; the response wrapper exists for the error check
            // above.
            return result.Decks;
        }

        public async Task<GetDeckResponse> GetDeck(Deck deck)
        {
            var url = $"{_baseUrl}/Decks/{deck.Id}";

            HttpResponseMessage response;
            using (var client = new HttpClient())
            {
                response = await client.GetAsync(url);
            }

            var json = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(json);
            }

            var result = JsonConvert.DeserializeObject<GetDeckResponse>(json);
            if (result == null)
            {
                throw new Exception("response is null");
            }

            if (!string.IsNullOrWhiteSpace(result.Error))
            {
                throw new Exception(result.Error);
            }
            // The whole response is returned because OnLoad needs both its cards and its words.
            return result;
        }
    }
}
