/*
 * Shape of the chapter-list JSON. The constructor's defaults leave Error null and Chapters empty
 * when the JSON omits them.
 */
using BridaVan.Quarivan.Shared.Models;
using System.Collections.Generic;

namespace BridaVan.Quarivan.Curricula.Servers.Responses
{
    internal class GetChaptersResponse
    {
        #region Properties

        public string Error { get; set; }
 
        public List<Chapter> Chapters { get; set; }

        #endregion Properties

        #region Constructors

        public GetChaptersResponse()
        {
            Error = null;
            Chapters = new List<Chapter>();
        }

        #endregion Constructors
    }
}
