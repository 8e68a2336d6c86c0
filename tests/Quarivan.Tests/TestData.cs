using System;
using System.IO;
using System.Threading.Tasks;
using BridaVan.Quarivan.Speaking.Chapters;
using ContentServer;
using PhoneHost;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quarivan.Tests
{
    /// <summary>
    /// Points the app's data folder (QUARIVAN_DATA) at a new empty temporary folder, and the app's
    /// servers (QUARIVAN_SERVER) at a content server started in this process.
    /// </summary>
    public static class TestData
    {
        public static readonly Guid LatinEnglish = new Guid("6a0d1c3e-1b7a-4c55-9d2e-0c1f5e7a1001");
        public static readonly Guid Chapter1 = new Guid("10000000-0000-4000-8000-000000000011");
        public static readonly Guid Chapter2 = new Guid("10000000-0000-4000-8000-000000000012");

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "quarivan-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("QUARIVAN_DATA", folder);
            Xamarin.Essentials.Permissions.Reset();
            return folder;
        }

        public static async Task<RunningServer> StartServer()
        {
            NewFolder();
            var server = await Program.StartAsync();
            Environment.SetEnvironmentVariable("QUARIVAN_SERVER", server.Url);
            return server;
        }

        /// <summary>
        /// Starts the app in the phone host, as the phone would.
        /// </summary>
        public static Host StartPhone(bool tablet = false)
        {
            return Host.Start(tablet, TextWriter.Null);
        }

        /// <summary>
        /// From the welcome page to a course's chapter list, with the server's chapters shown.
        /// </summary>
        public static void OpenChapters(Host phone, string language = "I speak English", string course = "LatinButton")
        {
            phone.Execute("tap " + language);
            phone.Execute("tap " + course);
            Screen.WaitFor(phone, s => s.Contains("#0 ") || s.Contains("\nalert "));
        }

        /// <summary>
        /// Lets the chapter's speaking data, that a tap on its Speak tile downloads in the
        /// background, be saved (at most 10 s): a table read while it is saved can be a part of it.
        /// </summary>
        public static void WaitForSpeakingData(Host phone, Guid chapterId)
        {
            var download = new DownloadService();
            for (var i = 0; i < 40 && download.GetSpeakingChapter(chapterId).Version == 0; i++)
                phone.Execute("wait 0.25");
        }
    }

    /// <summary>Reading the phone's screen while the app works on its own.</summary>
    public static class Screen
    {
        /// <summary>Shows the screen every 0.2 s until it holds what is looked for (at most 10 s).</summary>
        public static string WaitFor(Host phone, Func<string, bool> shows)
        {
            var screen = phone.Execute("screen");
            for (var i = 0; i < 50 && !shows(screen); i++)
            {
                phone.Execute("wait 0.2");
                screen = phone.Execute("screen");
            }
            return screen;
        }

        public static string WaitFor(Host phone, string text) => WaitFor(phone, s => s.Contains(text));

        /// <summary>The lines of one list row.</summary>
        public static string Row(string screen, int row)
        {
            var start = screen.IndexOf($"#{row} ");
            if (start < 0) return "";
            var end = screen.IndexOf($"#{row + 1} ", start);
            return end < 0 ? screen.Substring(start) : screen.Substring(start, end - start);
        }

        public static Page Top(Host phone) => ((NavigationPage)phone.App.MainPage).CurrentPage;
    }
}
