/*
 * Turns each edit into one JSON request against the management base address and checks the reply.
 * Each method builds a path and an anonymous body and hands both to Send. Send serializes the body
 * with Newtonsoft.Json, sends it with a new HttpClient and reads the whole reply as text. The four
 * illustration methods differ only in the platform path segment they pass to UpdateIllustration.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BridaVan.Quarivan.Management.Server.Responses;
using Newtonsoft.Json;

namespace BridaVan.Quarivan.Management.Server
{
    /// <summary>
    /// Sends the staff's edits of a chapter's reading to the content server. Throws with the body
    /// on a non-success status, on a null body, or when the response carries an error.
    /// </summary>
    public class ManagementServer
    {
        /// <summary>
        /// Base address for the management endpoints.
        /// </summary>
        private readonly string _baseUrl = Shared.Models.DataStorage.Server("https://content-api.example/api/Management");

        public async Task Override(Guid chapterId, TimeSpan startsAt, TimeSpan endsAt)
        {
            // POST to the chapter's WordOverrides path; Newtonsoft writes each TimeSpan in its
            // constant format, so 90 seconds goes out as "00:01:30".
            await Send(HttpMethod.Post, $"{_baseUrl}/Chapters/{chapterId}/WordOverrides", new { StartsAt = startsAt, EndsAt = endsAt });
        }

        public async Task UpdateMacIllustration(Guid id, string index, string mac, string width, string height)
        {
            await UpdateIllustration(id, "Mac", index, mac, width, height);
        }

        internal async Task UpdateWindowsIllustration(Guid id, string index, string windows, string width, string height)
        {
            await UpdateIllustration(id, "Windows", index, windows, width, height);
        }

        internal async Task UpdateTabletIllustration(Guid id, string index, string tablet, string width, string height)
        {
            await UpdateIllustration(id, "Tablet", index, tablet, width, height);
        }

        internal async Task UpdatePhoneIllustration(Guid id, string index, string phone, string width, string height)
        {
            await UpdateIllustration(id, "Phone", index, phone, width, height);
        }

        public async Task Update(Guid wordId, string target, string native, string startsAt, string endsAt, string index) {
            // PUT to the word's path; the strings are serialized as given, so a null argument is
            // sent as JSON null.
            await Send(HttpMethod.Put, $"{_baseUrl}/Words/{wordId}", new { Target = target, Native = native, StartsAt = startsAt, EndsAt = endsAt, Index = index });
        }

        private async Task UpdateIllustration(Guid id, string platform, string index, string placement, string width, string height)
        {
            // Placement carries the platform-specific value, e.g. UpdateTabletIllustration sends
            // its tablet argument as Placement under the Tablet path segment.
            await Send(HttpMethod.Put, $"{_baseUrl}/Illustrations/{id}/{platform}", new { Index = index, Placement = placement, Width = width, Height = height });
        }

        private async Task Send(HttpMethod method, string uri, object body)
        {
            HttpResponseMessage response;
            using (var httpClient = new HttpClient())
            {
                var request = new HttpRequestMessage(method, uri)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
                };
                response = await httpClient.SendAsync(request);
            }
            // The body is read even on failure so that the thrown exception carries the server's
            // text.
            var responseContent = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(responseContent);
            }
            // An empty success body deserializes to null and so throws "response is null" below; a
            // reply must hold a JSON object for the call to count as done.
            var httpResponse = JsonConvert.DeserializeObject<ManagementResponse>(responseContent);
            if (httpResponse == null)
            {
                throw new Exception("response is null");
            }
            // An Error made only of whitespace counts as no error.
            if (!string.IsNullOrWhiteSpace(httpResponse.Error))
            {
                throw new Exception(httpResponse.Error);
            }
        }
    }
}
