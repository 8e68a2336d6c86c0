/*
 * JSON shape of a lecture response. The lists start empty, so a response that omits one leaves it
 * empty rather than null. LessonsServer treats a non-blank Error as failure.
 */
using System.Collections.Generic;
using BridaVan.Quarivan.Speaking.Lessons.Models;

namespace BridaVan.Quarivan.Speaking.Lessons.Server.Responses
{
    public class GetLectureResponse
    {
        public List<Word> Words { get; set; }
        public List<Phrase> Phrases { get; set; }
        public List<Pronunciation> Pronunciations { get; set; }
        public string Error { get; set; }

        public GetLectureResponse()
        {
            Words = new List<Word>();
            Phrases = new List<Phrase>();
            Pronunciations = new List<Pronunciation>();
        }
    }
}
