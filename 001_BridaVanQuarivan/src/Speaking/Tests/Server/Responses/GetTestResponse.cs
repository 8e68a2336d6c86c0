/*
 * JSON body of the single-test call: its questions and accepted answers, or an Error text; both
 * lists start empty.
 */
using System.Collections.Generic;
using BridaVan.Quarivan.Speaking.Tests.Models;

namespace BridaVan.Quarivan.Speaking.Tests.Server.Responses
{    
    public class GetTestResponse
    {
        public List<Question> Questions { get; set; }
        public List<Answer> Answers { get; set; }
        public string Error { get; set; }

        public GetTestResponse()
        {
            Questions = new List<Question>();
            Answers = new List<Answer>();
        }
    }
}
