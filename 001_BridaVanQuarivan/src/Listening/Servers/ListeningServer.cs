/*
 * Fetches one chapter's listening data for a chapter id and stored version, and turns every
 * failure into an Exception.
 */
using BridaVan.Quarivan.Listening.Servers.Responses;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace BridaVan.Quarivan.Listening.Servers
{
    public class ListeningServer
    {
        private readonly string _baseUrl = Shared.Models.DataStorage.Server("https://listening-api.example/api/Listening");

        public async Task<GetListeningResponse> GetListening(Guid chapterId, int versionNumber)
        {
            var uri = $"{_baseUrl}/Chapters/{chapterId}/version/{versionNumber}";
            HttpResponseMessage response;
            using (var httpClient = new HttpClient())
            {
                // GetAsync buffers the body by default, so it can still be read after the client
                // is disposed.
                response = await httpClient.GetAsync(uri);
            }

            // The body is read before the status check, so a failed request throws with the
            // server's text.
            var responseText = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(responseText);
            }
            var listeningResponse = JsonConvert.DeserializeObject<GetListeningResponse>(responseText);
            if (listeningResponse == null)
                throw new Exception("response is null");

            // A successful status with a non-empty Error still counts as a failure.
            if (!string.IsNullOrWhiteSpace(listeningResponse.Error))
            {
                throw new Exception(listeningResponse.Error);
            }
            return listeningResponse;
        }
    }
}
