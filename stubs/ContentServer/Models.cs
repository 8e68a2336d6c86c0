// Stand-in for the content API: the rows it serves, named as the app's model classes so that the
// JSON (Newtonsoft defaults) carries the same property names.
using System;
using System.Collections.Generic;

namespace ContentServer
{
    public class Content
    {
        public List<Guid> Courses { get; set; } = new List<Guid>();
        public List<Chapter> Chapters { get; set; } = new List<Chapter>();

        public List<ReadingChapter> ReadingChapters { get; set; } = new List<ReadingChapter>();
        public List<ReadingWord> Words { get; set; } = new List<ReadingWord>();
        public List<Illustration> Illustrations { get; set; } = new List<Illustration>();
        public List<WordOverride> WordOverrides { get; set; } = new List<WordOverride>();

        public List<ListeningChapter> ListeningChapters { get; set; } = new List<ListeningChapter>();
        public List<Sentence> Sentences { get; set; } = new List<Sentence>();

        public List<SpeakingChapter> SpeakingChapters { get; set; } = new List<SpeakingChapter>();
        public List<Lesson> Lessons { get; set; } = new List<Lesson>();
        public List<Phrase> Phrases { get; set; } = new List<Phrase>();
        public List<LessonWord> LessonWords { get; set; } = new List<LessonWord>();
        public List<Pronunciation> Pronunciations { get; set; } = new List<Pronunciation>();
        public List<Test> Tests { get; set; } = new List<Test>();
        public List<Question> Questions { get; set; } = new List<Question>();
        public List<Answer> Answers { get; set; } = new List<Answer>();

        public List<FlashCardChapter> FlashCardChapters { get; set; } = new List<FlashCardChapter>();
        public List<Deck> Decks { get; set; } = new List<Deck>();
        public List<FlashCard> FlashCards { get; set; } = new List<FlashCard>();
        public List<FlashCardWord> FlashCardWords { get; set; } = new List<FlashCardWord>();

        /// <summary>
        /// Every media file, as its path under /media/, with its length in seconds (0 for a picture).
        /// </summary>
        public Dictionary<string, double> Media { get; set; } = new Dictionary<string, double>();
    }

    public class Chapter
    {
        public Guid Id { get; set; }
        public Guid CurriculumId { get; set; }
        public int Index { get; set; }
        public string Title { get; set; }
        public DateTime Modified { get; set; }
        public bool Reading { get; set; }
        public bool Listening { get; set; }
        public bool Speaking { get; set; }
        public bool FlashCards { get; set; }
        public bool Writing { get; set; }

        /// <summary>
        /// Read from the data set, never sent: only live chapters are listed.
        /// </summary>
        public bool IsLive { get; set; }
        public bool ShouldSerializeIsLive() => false;
    }

    public class ReadingChapter
    {
        public Guid Id { get; set; }
        public string PronounceWordsIn { get; set; }
        public string File { get; set; }
        public bool IsActive { get; set; }
        public int Version { get; set; }
        public string Author { get; set; }
    }

    public class ReadingWord
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public int Paragraph { get; set; }
        public int Index { get; set; }
        public string Target { get; set; }
        public string Native { get; set; }
        public TimeSpan StartsAt { get; set; }
        public TimeSpan EndsAt { get; set; }
    }

    public class Illustration
    {
        public Guid ID { get; set; }
        public Guid ChapterId { get; set; }
        public string File { get; set; }
        public int Index { get; set; }
        public string Phone { get; set; }
        public double Phone_Width { get; set; }
        public double Phone_Height { get; set; }
        public string Tablet { get; set; }
        public double Tablet_Width { get; set; }
        public double Tablet_Height { get; set; }
        public string Windows { get; set; }
        public double Windows_Width { get; set; }
        public double Windows_Height { get; set; }
        public string Mac { get; set; }
        public double Mac_Width { get; set; }
        public double Mac_Height { get; set; }
    }

    public class WordOverride
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public TimeSpan StartsAt { get; set; }
        public TimeSpan EndsAt { get; set; }
    }

    public class ListeningChapter
    {
        public Guid Id { get; set; }
        public string File { get; set; }
        public int Version { get; set; }
    }

    public class Sentence
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public string Text { get; set; }
        public string Speaker { get; set; }
        public string Answer { get; set; }
        public TimeSpan StartsAt { get; set; }
        public TimeSpan EndsAt { get; set; }
    }

    public class SpeakingChapter
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
    }

    public class Lesson
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public int Index { get; set; }
        public string File { get; set; }
        public string Pronunciator { get; set; }
        public bool IsActive { get; set; }
        public DateTime Modified { get; set; }
    }

    public class Phrase
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public Guid LessonId { get; set; }
        public string Text { get; set; }
        public TimeSpan StartsAt { get; set; }
        public TimeSpan AsksAt { get; set; }
        public TimeSpan ReplaysAt { get; set; }
        public TimeSpan EndsAt { get; set; }
    }

    public class LessonWord
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public Guid LessonId { get; set; }
        public Guid PhraseId { get; set; }
        public int Index { get; set; }
        public string Native { get; set; }
        public string Target { get; set; }
    }

    public class Pronunciation
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public Guid LessonId { get; set; }
        public string Text { get; set; }
        public TimeSpan StartsAt { get; set; }
        public TimeSpan EndsAt { get; set; }
    }

    public class Test
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public int Index { get; set; }
        public string File { get; set; }
        public string Pronunciator { get; set; }
    }

    public class Question
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public Guid TestId { get; set; }
        public string Text { get; set; }
        public TimeSpan StartsAt { get; set; }
        public TimeSpan StopsAt { get; set; }
        public TimeSpan EndsAt { get; set; }
    }

    public class Answer
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public Guid QuestionId { get; set; }
        public Guid TestId { get; set; }
        public string Text { get; set; }
    }

    public class FlashCardChapter
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
    }

    public class Deck
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public int Index { get; set; }
        public string Container { get; set; }
    }

    public class FlashCard
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public Guid DeckId { get; set; }
        public int Index { get; set; }
        public string File { get; set; }
        public string Text { get; set; }
    }

    public class FlashCardWord
    {
        public Guid Id { get; set; }
        public Guid ChapterId { get; set; }
        public Guid DeckId { get; set; }
        public Guid FlashCardId { get; set; }
        public int Index { get; set; }
        public string Target { get; set; }
        public string Native { get; set; }
    }

    /// <summary>
    /// A wrong spoken answer that the app reported.
    /// </summary>
    public class Wrong
    {
        public Guid QuestionId { get; set; }
        public string Text { get; set; }
    }
}
