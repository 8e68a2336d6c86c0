/*
 * Holds the deserialized server reply for one chapter; the constructor starts each list empty, so
 * a reply that omits a list field leaves an empty list rather than null.
 */
using System.Collections.Generic;
using BridaVan.Quarivan.Reading.Models;
using BridaVan.Quarivan.Shared.Models;

namespace BridaVan.Quarivan.Reading.Servers.Responses
{
    public class GetReadingResponse
    {
        public ReadingChapter ReadingChapter {set;get;}
        public List<Word> Words {get;set;}
        public List<Illustration> Illustrations {get;set;}
        public List<WordOverride> WordOverrides {get;set;}
        public string Error {get;set;}

        public GetReadingResponse()
        {
            Words = new List<Word>();
            Illustrations = new List<Illustration>();
            WordOverrides = new List<WordOverride>();
        }
    }
}
