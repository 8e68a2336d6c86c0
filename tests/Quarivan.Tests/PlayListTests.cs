/*
 * Tests the playlist page, which plays a course's stories one after another, through the phone
 * host. OpenPlayList chooses English as the known language and picks a course by its button. It
 * can also download chapter rows, waiting on each row's view model until it is downloaded, before
 * leaving the chapters and opening the playlist once no activity indicator is running. Icon reads
 * a row's state from the glyph it shows, so the tests can follow each story through download, play
 * and pause. Some tests point the server setting at a port with nothing behind it, so downloads or
 * loading fail.
 */
using System;
using System.Threading.Tasks;
using BridaVan.Quarivan.Client.Phone.Curricula;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Curricula;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Models;
using MediaManager;
using Xunit;

namespace Quarivan.Tests
{
    public class PlayListTests
    {
        /// <summary>
        /// The glyph set used to tell the row states apart.
        /// </summary>
        static readonly Icons Icons = new Icons();

        /// <summary>
        /// Checks in the order pause, play, download; a row showing none of them reads as "none".
        /// </summary>
        static string Icon(string screen, int row) =>
            Screen.Row(screen, row).Contains(Icons.PauseOutlinedCircled) ? "pause"
            : Screen.Row(screen, row).Contains(Icons.PlayOutlinedCircled) ? "play"
            : Screen.Row(screen, row).Contains(Icons.DownloadOutlinedCircled) ? "download" : "none";

        /// <summary>Opens a course's chapters (remembering it as the last course), then the playlist.</summary>
        static string OpenPlayList(PhoneHost.Host phone, string course, params int[] download)
        {
            phone.Execute("tap I speak English");
            phone.Execute("tap " + course);
            foreach (var row in download)
            {
                // Each row must be shown before its Download button is tapped. The chapters page's
                // view model is then polled until that row reports downloaded.
                Screen.WaitFor(phone, $"#{row} ");
                phone.Execute($"tap ChaptersListView#{row} DownloadButton");
                var chapters = (ChaptersPage)Screen.Top(phone);
                Screen.WaitFor(phone, s => chapters.ChapterCellViewModels[row].IsDownloaded);
            }
            phone.Execute("back");
            phone.Execute("tap PlayListButton");
            // Returns the first dump without a running indicator, by which point the stories have
            // loaded.
            return Screen.WaitFor(phone, s => !s.Contains("running"));
        }

        [Fact]
        public async Task OpeningShowsTheLastCoursesStories()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();

            var italian = OpenPlayList(phone, "ItalianButton");
            Assert.Contains("TargetLanguageImage source BridaVan.Quarivan.Client.Images.ItalianFlag.png\n", italian);
            // The Italian course shows its flag but no story rows.
            Assert.DoesNotContain("#0", italian);

            phone.Execute("back");
            phone.Execute("back");
            // Latin with row 0 downloaded: that row can play, row 1 still needs a download, and
            // there is no third row.
            var latin = OpenPlayList(phone, "LatinButton", 0);
            Assert.Contains("Images.RomanFlag.png", latin);
            Assert.Contains("01 Villa", Screen.Row(latin, 0));
            Assert.Contains("02 Aqua", Screen.Row(latin, 1));
            Assert.DoesNotContain("#2", latin);
            Assert.Equal("play", Icon(latin, 0));
            Assert.Equal("download", Icon(latin, 1));
        }

        [Fact]
        public async Task ChangingTheCourseSavesItAndLoadsItsStories()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            OpenPlayList(phone, "LatinButton");
            phone.Execute("tap PlaylistListView#0");
            // Row 0 showing pause means its story is playing.
            Screen.WaitFor(phone, s => Icon(s, 0) == "pause");

            Assert.Contains("[action sheet] \"Quarivan\" [Latin] [French] [Cancel]", phone.Execute("tap TargetLanguageButton"));
            // Cancelling the sheet changes nothing, so the story keeps playing.
            phone.Execute("answer Cancel");
            Assert.True(CrossMediaManager.Current.IsPlaying());

            phone.Execute("tap TargetLanguageButton");
            phone.Execute("answer French");
            var screen = Screen.WaitFor(phone, "02 Jardin");
            Assert.Contains("Images.FrenchFlag.png", screen);
            Assert.Contains("01 Maison", Screen.Row(screen, 0));
            Assert.DoesNotContain("Villa", screen);
            // Switching the course stops playback and saves French as the last English course in
            // the user settings.
            Assert.False(CrossMediaManager.Current.IsPlaying());
            var course = Course.GetCourse(new CurriculaService().GetUserSettings().LastEnglishCourseId);
            Assert.Equal(TargetLanguage.French, course.TargetLanguage);
        }

        [Fact]
        public async Task TapPlaysTapPausesTapResumesAndBackReleases()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            OpenPlayList(phone, "LatinButton");

            phone.Execute("tap PlaylistListView#0");
            Assert.Equal("pause", Icon(Screen.WaitFor(phone, s => Icon(s, 0) == "pause"), 0));
            phone.Execute("wait 0.5");
            phone.Execute("tap PlaylistListView#0");
            Assert.Equal("play", Icon(Screen.WaitFor(phone, s => Icon(s, 0) == "play"), 0));
            // Captured once the play icon is back. If it is unchanged 0.3 s later, playback really
            // stopped.
            var paused = CrossMediaManager.Current.Position;
            Assert.True(paused > TimeSpan.Zero);
            phone.Execute("wait 0.3");
            Assert.Equal(paused, CrossMediaManager.Current.Position);

            phone.Execute("tap PlaylistListView#0");
            Assert.Equal("pause", Icon(Screen.WaitFor(phone, s => Icon(s, 0) == "pause"), 0));
            // A third tap resumes from the paused position; a restart would have gone back below
            // it.
            Assert.True(CrossMediaManager.Current.Position >= paused);

            phone.Execute("back");
            phone.Execute("wait 0.3");
            Assert.False(CrossMediaManager.Current.IsPlaying());
        }

        [Fact]
        public async Task WhenAStoryEndsTheNextOnePlays()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            // Row 1 of the French course starts undownloaded.
            Assert.Equal("download", Icon(OpenPlayList(phone, "FrenchButton"), 1));

            // the tapped story downloads and plays, and the next one is fetched meanwhile
            phone.Execute("tap PlaylistListView#0");
            // Row 1 turning to play while row 0 shows pause means the next story finished
            // downloading while the first one plays.
            var screen = Screen.WaitFor(phone, s => Icon(s, 1) == "play");
            Assert.Equal("pause", Icon(screen, 0));

            // When the first story ends, row 1 plays and row 0 goes back to its play icon.
            screen = Screen.WaitFor(phone, s => Icon(s, 1) == "pause");
            Assert.Equal("pause", Icon(screen, 1));
            Assert.Equal("play", Icon(screen, 0));
            phone.Execute("back");
        }

        [Fact]
        public async Task AStoryWhoseDownloadFailedIsDownloadedByTheNextTap()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            OpenPlayList(phone, "FrenchButton");

            // Points the server setting at a port with nothing behind it, so this tap's download
            // fails with an alert.
            Environment.SetEnvironmentVariable("QUARIVAN_SERVER", "http://127.0.0.1:1");
            phone.Execute("tap PlaylistListView#0");
            Screen.WaitFor(phone, "alert ");
            // The server is back before the alert is closed; a failed story still starts nothing.
            Environment.SetEnvironmentVariable("QUARIVAN_SERVER", server.Url);
            phone.Execute("answer Okay");
            Screen.WaitFor(phone, s => !s.Contains("running"));
            phone.Execute("wait 1");
            // After the alert, the row still needs a download and nothing is playing.
            Assert.Equal("download", Icon(phone.Execute("screen"), 0));

            // With the server restored, the next tap downloads the story and plays it.
            phone.Execute("tap PlaylistListView#0");
            Assert.Equal("pause", Icon(Screen.WaitFor(phone, s => Icon(s, 0) == "pause"), 0));
        }

        [Fact]
        public void OpeningWithTheServerDownAndNothingStoredSaysSo()
        {
            // A fresh folder leaves nothing stored that could fill the playlist.
            TestData.NewFolder();
            Environment.SetEnvironmentVariable("QUARIVAN_SERVER", "http://127.0.0.1:1");
            using var phone = TestData.StartPhone();
            phone.Execute("tap I speak English");
            phone.Execute("tap PlayListButton");

            var screen = Screen.WaitFor(phone, "alert ");
            Assert.Contains("alert \"Quarivan\" \"The application has encountered an unknown error.", screen);
            phone.Execute("answer Okay");
            screen = phone.Execute("screen");
            // Once the alert is answered, no rows and no running indicator are left.
            Assert.DoesNotContain("#0", screen);
            Assert.DoesNotContain("running", screen);
        }
    }
}
