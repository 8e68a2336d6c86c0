/*
 * JSON shape of the server's listening reply: error text, chapter row and sentences.
 */
using BridaVan.Quarivan.Listening.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BridaVan.Quarivan.Listening.Servers.Responses
{
    public class GetListeningResponse
    {
        public string Error { get; set; }
        public ListeningChapter Chapter { get; set; }

        public List<Sentence> Sentences { get; set; }

        public GetListeningResponse()
        {
            // When the JSON leaves out Sentences, callers get an empty list rather than null.
            Sentences = new List<Sentence>();
        }
    }
}
