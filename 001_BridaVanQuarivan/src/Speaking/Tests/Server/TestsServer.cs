/*
 * Fetches a chapter's tests and a test's questions and answers from the speaking API as JSON, and
 * posts wrong answers to it. Every call uses a new HttpClient disposed once the response arrives,
 * then reads the body. It throws an Exception holding that body on a non-success status, "response
 * is null" when the JSON deserialises to null, or the response's Error text when that is not
 * blank. Data comes back only from a successful response with a blank Error.
 */
using System;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using Newtonsoft.Json;
using System.Net.Http;
using BridaVan.Quarivan.Speaking.Tests.Models;
using System.Threading.Tasks;
using System.Collections.Generic;
using BridaVan.Quarivan.Speaking.Tests.Server.Responses;
using System.Text;

namespace BridaVan.Quarivan.Speaking.Tests.Server
{
    public class TestsServer
    {
        /// <summary>
        /// DataStorage.Server receives the default address, and its return value is the base of
        /// every request.
        /// </summary>
        private readonly string _baseUrl = Shared.Models.DataStorage.Server("https://speaking-api.example/api/Speaking");
        public async Task<List<Test>> GetTests(SpeakingChapter chapter)
        {
            var uri = $"{_baseUrl}/Chapters/{chapter.Id}/Tests/";
            HttpResponseMessage response;
            // GetAsync buffers the whole body by default, so it can still be read after the client
            // is disposed.
            using (var httpClient = new HttpClient())
            {
                response = await httpClient.GetAsync(uri);
            }
            var content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(content);
            }
            // An empty body or a literal JSON null deserialises to null and is caught just below.
            var httpResponse = JsonConvert.DeserializeObject<GetTestsResponse>(content);
            if (httpResponse == null)
            {
                throw new Exception("response is null");
            }
            if (!string.IsNullOrWhiteSpace(httpResponse.Error))
            {
                throw new Exception(httpResponse.Error);
            }
            // The list is empty rather than null when the JSON omits Tests, because the
            // constructor sets it.
            return httpResponse.Tests;
        }

        /// <summary>
        /// Returns a test's questions and accepted answers together from one request.
        /// </summary>
        public async Task<(List<Question> Questions, List<Answer> Answers)> GetTest(Guid testId)
        {
            var uri = $"{_baseUrl}/Tests/{testId}";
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
            var httpResponse = JsonConvert.DeserializeObject<GetTestResponse>(content);
            if (httpResponse == null)
            {
                throw new Exception("response is null");
            }
            if (!string.IsNullOrWhiteSpace(httpResponse.Error))
            {
                throw new Exception(httpResponse.Error);
            }
            return (httpResponse.Questions, httpResponse.Answers);
        }

        /// <summary>
        /// Sends the Wrong as a UTF-8 JSON body; success returns nothing, and failures are reported
        /// the same way as in the GET calls.
        /// </summary>
        public async Task PostWrong(Wrong wrong)
        {
            var uri = _baseUrl + "/WrongAnswer";
            var content = new StringContent(JsonConvert.SerializeObject(wrong), Encoding.UTF8, "application/json");
            HttpResponseMessage response;
            using (var httpClient = new HttpClient())
            {
                response = await httpClient.PostAsync(uri, content);
            }
            var responseContent = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(responseContent);
            }
            var httpResponse = JsonConvert.DeserializeObject<PostWrongResponse>(responseContent);
            if (httpResponse == null)
            {
                throw new Exception("response is null");
            }
            if (!string.IsNullOrWhiteSpace(httpResponse.Error))
            {
                throw new Exception(httpResponse.Error);
            }
        }
    }
}
