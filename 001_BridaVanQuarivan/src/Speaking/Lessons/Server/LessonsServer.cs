/*
 * Fetches a chapter's lesson list and a lesson's lecture over HTTP GET and deserializes the JSON
 * with Newtonsoft.Json. Both methods follow the same steps. Any failure becomes an exception: a
 * non-success status carries the body text, a body that deserializes to null gives "response is
 * null", and a non-blank Error field carries that message. Callers such as LessonsService get only
 * successful payloads.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using BridaVan.Quarivan.Speaking.Lessons.Server.Responses;

namespace BridaVan.Quarivan.Speaking.Lessons.Server
{
    public class LessonsServer
    {
        /// <summary>
        /// Base address from DataStorage.Server, with each request path appended to it.
        /// </summary>
        readonly string _baseUrl = Shared.Models.DataStorage.Server("https://api-v4.example/api/Speaking");

        public async Task<List<Lesson>> GetLessons(SpeakingChapter chapter)
        {
            var url = $"{_baseUrl}/Chapters/{chapter.Id}/Lessons/";
            HttpResponseMessage response;
            using (var client = new HttpClient())
            {
                response = await client.GetAsync(url);
            }

            // The body is read before the status check, so the server's error text can go into the
            // exception.
            var responseText = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(responseText);
            }

            var getLessonsResponse = JsonConvert.DeserializeObject<GetLessonsResponse>(responseText);
            // A body of "null" deserializes to null, which is caught here before the Error field
            // is read.
            if (getLessonsResponse == null)
            {
                throw new Exception("response is null");
            }
            if (!string.IsNullOrWhiteSpace(getLessonsResponse.Error))
            {
                throw new Exception(getLessonsResponse.Error);
            }
            // Never null from the shown code, since GetLessonsResponse starts with an empty list
            // unless the JSON sets it.
            return getLessonsResponse.Lessons;
        }
        
        public async Task<GetLectureResponse> GetLecture(Lesson lesson)
        {
            var url = $"{_baseUrl}/Lessons/{lesson.Id}/Lecture";
            HttpResponseMessage response;
            using (var client = new HttpClient())
            {
                response = await client.GetAsync(url);
            }

            var responseText = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(responseText);
            }

            var getLectureResponse = JsonConvert.DeserializeObject<GetLectureResponse>(responseText);
            
            if (getLectureResponse == null)
            {
                throw new Exception("response is null");
            }
            
            // The server can report a failure in Error even with a success status.
            if (!string.IsNullOrWhiteSpace(getLectureResponse.Error))
            {
                throw new Exception(getLectureResponse.Error);
            }
            return getLectureResponse;
        }
    }
}
