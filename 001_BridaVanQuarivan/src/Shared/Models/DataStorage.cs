using System;
using System.IO;
using Xamarin.Essentials;

namespace BridaVan.Quarivan.Shared.Models
{
    /// <summary>
    /// Where chapters are kept on the device and where their media are downloaded or streamed
    /// from. QUARIVAN_SERVER, when set, replaces the scheme and host of every server address.
    /// </summary>
    public static class DataStorage
    {
        #region Properties

        /// <summary>
        /// Two media hosts; the attempt number picks one, so a retry may use the other.
        /// </summary>
        private static readonly string[] MediaHosts =
        {
            "https://media-1.example/media",
            "https://media-2.example/media"
        };

        private static readonly Random Random = new Random();

        #endregion Properties

        #region Methods

        /// <summary>
        /// The address with the scheme and host of QUARIVAN_SERVER and its own path; unchanged
        /// when the setting is not set.
        /// </summary>
        public static string Server(string url)
        {
            var server = Environment.GetEnvironmentVariable("QUARIVAN_SERVER");

            if (string.IsNullOrWhiteSpace(server))
            {
                return url;
            }

            var address = new Uri(url);

            return server.TrimEnd('/') + address.PathAndQuery;
        }

        public static string GetChapter(Guid chapterId)
        {
            return Path.Combine(FileSystem.AppDataDirectory, chapterId.ToString());
        }

        public static string GetReadingAudio(int attempt, string file)
        {
            return GetMedia(attempt, "reading", file);
        }

        public static string GetReadingAudioRandom(string file)
        {
            return GetMedia(Random.Next(2), "reading", file);
        }

        public static string GetReadingPicture(int attempt, string file)
        {
            return GetMedia(attempt, "reading", file);
        }

        public static string GetListeningAudio(int attempt, string file)
        {
            return GetMedia(attempt, "listening", file);
        }

        public static string GetListeningAudioRandom(string file)
        {
            return GetMedia(Random.Next(2), "listening", file);
        }

        public static string GetSpeakingLessonAudio(int attempt, string file)
        {
            return GetMedia(attempt, "speaking/lessons", file);
        }

        public static string GetSpeakingLectureAudioRandom(string file)
        {
            return GetMedia(Random.Next(2), "speaking/lessons", file);
        }

        public static string GetSpeakingTestAudio(int attempt, string file)
        {
            return GetMedia(attempt, "speaking/tests", file);
        }

        public static string GetSpeakingTestAudioRandom(string file)
        {
            return GetMedia(Random.Next(2), "speaking/tests", file);
        }

        public static string GetFlashCardAudio(int attempt, string container, string file)
        {
            return GetMedia(attempt, "flashcards/" + Uri.EscapeDataString(container), file);
        }

        private static string GetMedia(int attempt, string folder, string file)
        {
            var host = MediaHosts[Math.Abs(attempt) % MediaHosts.Length];

            return Server($"{host}/{folder}/{Uri.EscapeDataString(file)}");
        }

        #endregion Methods
    }
}
