using System.Collections.Generic;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using BridaVan.Quarivan.Speaking.Tests.Models;

namespace BridaVan.Quarivan.Speaking.Chapters.Server.Responses
{
    /// <summary>
    /// A whole speaking chapter. Lists start empty so a body lacking a field gives an empty list;
    /// SpeakingChapter has no default and stays null if the field is absent.
    /// </summary>
    public class GetChapterResponse
    {
        public SpeakingChapter SpeakingChapter { get; set; }
        public List<Lesson> Lessons { get; set; }
        public List<Phrase> Phrases { get; set; }
        public List<Word> Words { get; set; }
        public List<Pronunciation> Pronunciations { get; set; }
        public List<Test> Tests { get; set; }
        public List<Question> Questions { get; set; }
        public List<Answer> Answers { get; set; }
        public string Error { get; set; }

        public GetChapterResponse()
        {
            Lessons = new List<Lesson>();
            Phrases = new List<Phrase>();
            Words = new List<Word>();
            Pronunciations = new List<Pronunciation>();
            Tests = new List<Test>();
            Questions = new List<Question>();
            Answers = new List<Answer>();
        }
    }
}
