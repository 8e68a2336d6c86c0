/*
 * JSON body listing a chapter's tests, or an Error text; Tests starts as an empty list.
 */
using System.Collections.Generic;
using BridaVan.Quarivan.Speaking.Tests.Models;

namespace BridaVan.Quarivan.Speaking.Tests.Server.Responses
{    
    public class GetTestsResponse
    {        
        public List<Test> Tests { get; set; }
        public string Error { get; set; }

        public GetTestsResponse()
        {
            Tests = new List<Test>();
        }
    }
}
