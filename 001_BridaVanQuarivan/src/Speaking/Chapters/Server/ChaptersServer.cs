/*
 * Fetches one speaking chapter by GET, with the chapter id and the locally stored version in the
 * path, and turns each failure into an exception: a failed status carries the body as its message,
 * and a body holding an Error carries that text.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Chapters.Server.Responses;

namespace BridaVan.Quarivan.Speaking.Chapters.Server
{
    /// <summary>
    /// Client for the speaking chapter download; it throws on a failed status, an empty body or a
    /// non-blank Error field.
    /// </summary>
    public class ChaptersServer
    {
        /// <summary>
        /// Passed through DataStorage.Server, so QUARIVAN_SERVER can redirect requests while the
        /// path stays.
        /// </summary>
        private readonly string _baseUrl = Shared.Models.DataStorage.Server("https://speaking-api.example/api/Speaking");

        public async Task<GetChapterResponse> GetChapter(SpeakingChapter chapter)
        {
            // Version 0, given for a chapter never stored, asks for the whole chapter.
            var uri = $"{_baseUrl}/Chapters/{chapter.Id}/version/{chapter.Version}";
            HttpResponseMessage response;
            using (var httpClient = new HttpClient())
            {
                response = await httpClient.GetAsync(uri);
            }
            var content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(content);
            }
            var httpResponse = JsonConvert.DeserializeObject<GetChapterResponse>(content);
            if (httpResponse == null)
            {
                throw new Exception("response is null");
            }
            // A successful status can still carry an error in the body.
            if (!string.IsNullOrWhiteSpace(httpResponse.Error))
            {
                throw new Exception(httpResponse.Error);
            }
            return httpResponse;
        }
    }
}
