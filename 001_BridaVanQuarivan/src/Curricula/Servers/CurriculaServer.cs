/*
 * Fetches a curriculum's live chapters from the curricula web service as JSON. Every failure is
 * raised as an exception: a non-success status carries the response body, and a null result or a
 * non-empty Error field is thrown too.
 */
using BridaVan.Quarivan.Curricula.Servers.Responses;
using BridaVan.Quarivan.Shared.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BridaVan.Quarivan.Curricula.Servers
{
    public class CurriculaServer
    {
        #region Properties 

        private readonly string _baseUrl = DataStorage.Server("https://curricula-service.example/api/Curricula");

        #endregion Properties

        #region Methods

        public async Task<List<Chapter>> GetChapters(Guid curriculumId)
        {
            // The curriculum id and the isLiveOnly flag are both path segments.
            var source = $"{_baseUrl}/{curriculumId}/Chapters/isLiveOnly/{true}";

            HttpResponseMessage response;

            using (HttpClient client = new HttpClient())
            {
                response = await client.GetAsync(source);
            }

            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(content);
            }

            // Chapters come back in server order; CurriculaService sorts them by Index.
            var result = JsonConvert.DeserializeObject<GetChaptersResponse>(content);

            if (result == null)
            {
                throw new Exception("response is null");
            }

            if (!String.IsNullOrWhiteSpace(result.Error))
            {
                throw new Exception(result.Error);
            }
       
            return result.Chapters;
        }

        private string IsLiveOnly()
        {
            return "true";
        }

        #endregion Methods
    }
}
