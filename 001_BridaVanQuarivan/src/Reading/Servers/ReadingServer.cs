/*
 * Fetches one chapter's reading data from the server for a given local version and deserializes it
 * into a GetReadingResponse. A failure status, a null result and a non-blank Error field each
 * become an exception carrying the server's text, so callers get either a response or an
 * exception.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BridaVan.Quarivan.Reading.Models;
using BridaVan.Quarivan.Reading.Servers.Responses;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Shared.Repositories;
using Newtonsoft.Json;

namespace BridaVan.Quarivan.Reading.Servers
{
    public class ReadingServer
    {
        readonly string _baseUrl = DataStorage.Server("https://app-v4.example/api/Reading");
        
        public async Task<GetReadingResponse> GetReading(Chapter chapter, int versionNumber)
        {
            string url = $"{_baseUrl}/Chapters/{chapter.Id}/version/{versionNumber}";

            HttpResponseMessage response;
            using (var client = new HttpClient())
            {
                response = await client.GetAsync(url);
            }
            // The body is read before the status check so that a failure's error text can become
            // the exception message.
            string content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(content);
            }
            var result = JsonConvert.DeserializeObject<GetReadingResponse>(content);
            if (result == null)
            {
                throw new Exception("response is null");
            }
            if (!String.IsNullOrWhiteSpace(result.Error))
            {
                throw new Exception(result.Error);
            }
            return result;
        }
    }
}
