// Stand-in for the content API: the data set of Data/content.json, held in memory. It answers the
// API's calls as JSON, applies the Management edits, keeps the wrong answers the app posts, and
// makes the media (silent WAV files, blank PNG pictures).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace ContentServer
{
    public class ContentStore
    {
        #region Properties

        private const int SampleRate = 8000;

        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==");

        private readonly object _sync = new object();
        private readonly List<Wrong> _wrongs = new List<Wrong>();
        private readonly ConcurrentDictionary<string, byte[]> _media = new ConcurrentDictionary<string, byte[]>();

        /// <summary>
        /// The current data, edits included. Read it only while no request is being answered.
        /// </summary>
        public Content Data { get; }

        /// <summary>
        /// A copy of the wrong answers posted so far, in the order they came.
        /// </summary>
        public List<Wrong> WrongAnswers
        {
            get { lock (_sync) return _wrongs.ToList(); }
        }

        #endregion Properties

        #region Constructors

        public ContentStore(Content data)
        {
            Data = data;
        }

        /// <summary>
        /// Loads Data/content.json from beside the assembly.
        /// </summary>
        public static ContentStore Load()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Data", "content.json");
            return new ContentStore(JsonConvert.DeserializeObject<Content>(File.ReadAllText(path)));
        }

        #endregion Constructors

        #region Queries

        // Each query gives null for an unknown id; the server turns that into a 404.

        public string GetChapters(Guid courseId, bool liveOnly) => Reply(d => !d.Courses.Contains(courseId) ? null : new
        {
            Error = (string)null,
            Chapters = d.Chapters.Where(x => x.CurriculumId == courseId && (x.IsLive || !liveOnly)).OrderBy(x => x.Index)
        });

        public string GetReading(Guid chapterId) => Reply(d => Find(d.ReadingChapters, x => x.Id == chapterId, rc => new
        {
            Error = (string)null,
            ReadingChapter = rc,
            Words = d.Words.Where(x => x.ChapterId == chapterId).OrderBy(x => x.Paragraph).ThenBy(x => x.Index),
            Illustrations = d.Illustrations.Where(x => x.ChapterId == chapterId),
            WordOverrides = d.WordOverrides.Where(x => x.ChapterId == chapterId)
        }));

        public string GetListening(Guid chapterId) => Reply(d => Find(d.ListeningChapters, x => x.Id == chapterId, lc => new
        {
            Error = (string)null,
            Chapter = lc,
            Sentences = d.Sentences.Where(x => x.ChapterId == chapterId).OrderBy(x => x.StartsAt)
        }));

        public string GetFlashCards(Guid chapterId) => Reply(d => Find(d.FlashCardChapters, x => x.Id == chapterId, fc => new
        {
            Error = (string)null,
            FlashCardChapter = fc,
            FlashCards = d.FlashCards.Where(x => x.ChapterId == chapterId).OrderBy(x => x.Index),
            Decks = d.Decks.Where(x => x.ChapterId == chapterId).OrderBy(x => x.Index),
            Words = d.FlashCardWords.Where(x => x.ChapterId == chapterId).OrderBy(x => x.Index)
        }));

        public string GetDecks(Guid chapterId) => Reply(d => Find(d.FlashCardChapters, x => x.Id == chapterId, fc => new
        {
            Error = (string)null,
            Decks = d.Decks.Where(x => x.ChapterId == chapterId).OrderBy(x => x.Index)
        }));

        public string GetDeck(Guid deckId) => Reply(d => Find(d.Decks, x => x.Id == deckId, deck => new
        {
            Error = (string)null,
            Words = d.FlashCardWords.Where(x => x.DeckId == deckId).OrderBy(x => x.Index),
            FlashCards = d.FlashCards.Where(x => x.DeckId == deckId).OrderBy(x => x.Index)
        }));

        public string GetSpeaking(Guid chapterId) => Reply(d => Find(d.SpeakingChapters, x => x.Id == chapterId, sc => new
        {
            Error = (string)null,
            SpeakingChapter = sc,
            Lessons = d.Lessons.Where(x => x.ChapterId == chapterId).OrderBy(x => x.Index),
            Phrases = d.Phrases.Where(x => x.ChapterId == chapterId).OrderBy(x => x.StartsAt),
            Words = d.LessonWords.Where(x => x.ChapterId == chapterId).OrderBy(x => x.Index),
            Pronunciations = d.Pronunciations.Where(x => x.ChapterId == chapterId).OrderBy(x => x.StartsAt),
            Tests = d.Tests.Where(x => x.ChapterId == chapterId).OrderBy(x => x.Index),
            Questions = d.Questions.Where(x => x.ChapterId == chapterId).OrderBy(x => x.StartsAt),
            Answers = d.Answers.Where(x => x.ChapterId == chapterId)
        }));

        public string GetLessons(Guid chapterId) => Reply(d => Find(d.SpeakingChapters, x => x.Id == chapterId, sc => new
        {
            Error = (string)null,
            Lessons = d.Lessons.Where(x => x.ChapterId == chapterId).OrderBy(x => x.Index)
        }));

        public string GetLecture(Guid lessonId) => Reply(d => Find(d.Lessons, x => x.Id == lessonId, lesson => new
        {
            Error = (string)null,
            Words = d.LessonWords.Where(x => x.LessonId == lessonId).OrderBy(x => x.Index),
            Phrases = d.Phrases.Where(x => x.LessonId == lessonId).OrderBy(x => x.StartsAt),
            Pronunciations = d.Pronunciations.Where(x => x.LessonId == lessonId).OrderBy(x => x.StartsAt)
        }));

        public string GetTests(Guid chapterId) => Reply(d => Find(d.SpeakingChapters, x => x.Id == chapterId, sc => new
        {
            Error = (string)null,
            Tests = d.Tests.Where(x => x.ChapterId == chapterId).OrderBy(x => x.Index)
        }));

        public string GetTest(Guid testId) => Reply(d => Find(d.Tests, x => x.Id == testId, test => new
        {
            Error = (string)null,
            Questions = d.Questions.Where(x => x.TestId == testId).OrderBy(x => x.StartsAt),
            Answers = d.Answers.Where(x => x.TestId == testId)
        }));

        /// <summary>
        /// The bytes of a media file named in the data set, made on first use, or null.
        /// </summary>
        public byte[] GetMedia(string path)
        {
            if (!Data.Media.TryGetValue(path, out var seconds))
            {
                return null;
            }

            return _media.GetOrAdd(path, x => x.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? BlankPng : Silence(seconds));
        }

        #endregion Queries

        #region Edits

        // Each edit gives the error text, or null when it was applied.

        public string PostWrong(Wrong wrong)
        {
            lock (_sync)
            {
                if (!Data.Questions.Any(x => x.Id == wrong.QuestionId))
                {
                    return $"Unknown question {wrong.QuestionId}";
                }

                _wrongs.Add(wrong);
                return null;
            }
        }

        public string AddOverride(Guid chapterId, TimeSpan startsAt, TimeSpan endsAt)
        {
            lock (_sync)
            {
                if (!RaiseVersion(chapterId))
                {
                    return $"Unknown reading chapter {chapterId}";
                }

                Data.WordOverrides.Add(new WordOverride { Id = Guid.NewGuid(), ChapterId = chapterId, StartsAt = startsAt, EndsAt = endsAt });
                return null;
            }
        }

        public string UpdateWord(Guid wordId, string target, string native, string startsAt, string endsAt, string index)
        {
            lock (_sync)
            {
                var word = Data.Words.FirstOrDefault(x => x.Id == wordId);
                if (word == null)
                {
                    return $"Unknown word {wordId}";
                }

                if (!TimeSpan.TryParse(startsAt, CultureInfo.InvariantCulture, out var starts)
                    || !TimeSpan.TryParse(endsAt, CultureInfo.InvariantCulture, out var ends)
                    || !int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out var position))
                {
                    return $"Invalid start '{startsAt}', end '{endsAt}' or index '{index}'";
                }

                word.Target = target ?? word.Target;
                word.Native = native ?? word.Native;
                word.StartsAt = starts;
                word.EndsAt = ends;
                word.Index = position;
                RaiseVersion(word.ChapterId);
                return null;
            }
        }

        /// <summary>
        /// Sets one platform's placement and size: platform is Phone, Tablet, Windows or Mac.
        /// </summary>
        public string UpdateIllustration(Guid id, string platform, string index, string placement, string width, string height)
        {
            lock (_sync)
            {
                var illustration = Data.Illustrations.FirstOrDefault(x => x.ID == id);
                if (illustration == null)
                {
                    return $"Unknown illustration {id}";
                }

                if (!int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out var paragraph)
                    || !double.TryParse(width, NumberStyles.Float, CultureInfo.InvariantCulture, out var w)
                    || !double.TryParse(height, NumberStyles.Float, CultureInfo.InvariantCulture, out var h))
                {
                    return $"Invalid index '{index}', width '{width}' or height '{height}'";
                }

                illustration.Index = paragraph;
                switch (platform.ToLowerInvariant())
                {
                    case "phone": (illustration.Phone, illustration.Phone_Width, illustration.Phone_Height) = (placement, w, h); break;
                    case "tablet": (illustration.Tablet, illustration.Tablet_Width, illustration.Tablet_Height) = (placement, w, h); break;
                    case "windows": (illustration.Windows, illustration.Windows_Width, illustration.Windows_Height) = (placement, w, h); break;
                    default: (illustration.Mac, illustration.Mac_Width, illustration.Mac_Height) = (placement, w, h); break;
                }

                RaiseVersion(illustration.ChapterId);
                return null;
            }
        }

        #endregion Edits

        #region Methods

        /// <summary>
        /// Builds the response and writes it under the lock, so no edit lands halfway through.
        /// </summary>
        private string Reply(Func<Content, object> build)
        {
            lock (_sync)
            {
                var response = build(Data);
                return response == null ? null : JsonConvert.SerializeObject(response);
            }
        }

        private static object Find<T>(List<T> rows, Func<T, bool> match, Func<T, object> build) where T : class
        {
            var row = rows.FirstOrDefault(match);
            return row == null ? null : build(row);
        }

        private bool RaiseVersion(Guid chapterId)
        {
            var readingChapter = Data.ReadingChapters.FirstOrDefault(x => x.Id == chapterId);
            if (readingChapter != null)
            {
                readingChapter.Version++;
            }

            return readingChapter != null;
        }

        /// <summary>
        /// A WAV file of silence: 16-bit mono PCM at 8000 Hz.
        /// </summary>
        private static byte[] Silence(double seconds)
        {
            var length = (int)(seconds * SampleRate) * 2;
            var wav = new byte[44 + length];
            using (var writer = new BinaryWriter(new MemoryStream(wav)))
            {
                writer.Write("RIFF"u8);
                writer.Write(36 + length);
                writer.Write("WAVEfmt "u8);
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SampleRate);
                writer.Write(SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data"u8);
                writer.Write(length);
            }

            return wav;
        }

        #endregion Methods
    }
}
