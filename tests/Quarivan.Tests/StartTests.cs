/*
 * Covers the phone's welcome page, course choice, the chapter list, chapter download and deletion,
 * tile navigation and sharing, each through a phone host started by TestData. A server that is
 * down is simulated by setting the server environment variable to an unreachable local address
 * before the phone starts or acts. One test first loads the chapters with the server up, then
 * starts a second phone to show that stored chapters are reused. Stored settings are checked by
 * reading them back with a new CurriculaService. Download state is checked through the chapters
 * page's cell view models.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BridaVan.Quarivan.Client.Phone.Curricula;
using BridaVan.Quarivan.Curricula;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Models;
using PhoneHost;
using Xamarin.Forms;
using Xunit;

namespace Quarivan.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheLastChosenLanguageIsOnTopOfTheWelcomePage()
        {
            // NewFolder is called before the phone starts, so this phone starts with the folder it
            // sets up.
            TestData.NewFolder();
            using var phone = TestData.StartPhone();
            Assert.Contains("[push] registered", phone.Log);
            var welcome = Screen.Top(phone);
            // Row gives the Grid row of a named view on the welcome page, which is how the order
            // of the language buttons is checked.
            int Row(string name) => Grid.GetRow(welcome.FindByName<View>(name));

            phone.Execute("tap I speak English");
            Assert.Contains("LatinTitle \"Latin\"", phone.Execute("screen"));
            phone.Execute("back");
            // After English is chosen, its button sits at row 2, the top position.
            Assert.Equal(2, Row("EnglishUniversityButton"));

            phone.Execute("tap Yo hablo Español");
            var courses = phone.Execute("screen");
            Assert.Contains("LatinTitle \"Latín\"", courses);
            Assert.Contains("EnglishButton", courses);
            phone.Execute("back");
            // Choosing Spanish moves its button to row 2 and pushes English down to row 4, so the
            // last chosen language is on top.
            Assert.Equal(2, Row("SpanishUniversityButton"));
            Assert.Equal(4, Row("EnglishUniversityButton"));
            // A new service reads the stored settings, proving the choice was saved and not only
            // shown.
            Assert.Equal(TaughtIn.Spanish, new CurriculaService().GetUserSettings().TaughtIn);
        }

        [Fact]
        public async Task ACourseOpensItsChaptersAndIsRemembered()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();

            phone.Execute("tap Yo hablo Español");
            // Each taught-in language keeps its own last course, so Spanish and English each get
            // one course opened here.
            Assert.Contains("[page] ChaptersPage \"Inglés\"", phone.Execute("tap EnglishButton"));
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("tap I speak English");
            Assert.Contains("[page] ChaptersPage \"Italian\"", phone.Execute("tap ItalianButton"));

            var settings = new CurriculaService().GetUserSettings();
            // Expected ids are built from a Course with the same target and taught-in language.
            Assert.Equal(new Course(TargetLanguage.English, TaughtIn.Spanish).Id, settings.LastSpanishCourseId);
            Assert.Equal(new Course(TargetLanguage.Italian, TaughtIn.English).Id, settings.LastEnglishCourseId);
        }

        [Fact]
        public async Task ChaptersComeFromTheServerAndStayWhenItIsDown()
        {
            // The server is disposed at the end of this block, so the second phone below has no
            // server to reach.
            await using (var server = await TestData.StartServer())
            {
                using var phone = TestData.StartPhone();
                TestData.OpenChapters(phone);
                var screen = Screen.WaitFor(phone, "02 Aqua");
                // Chapters are listed in order, and only the server's chapters appear.
                Assert.True(screen.IndexOf("01 Villa") < screen.IndexOf("02 Aqua"));
                Assert.DoesNotContain("Forum", screen);
            }

            Environment.SetEnvironmentVariable("QUARIVAN_SERVER", "http://127.0.0.1:1");
            using var again = TestData.StartPhone();
            TestData.OpenChapters(again);
            var stored = Screen.WaitFor(again, "02 Aqua");
            // Even from storage, the chapter label sits directly under a CardToAnimate, and no
            // alert is logged.
            Assert.Matches(@"CardToAnimate\n\s*Label ""01 Villa""", stored);
            Assert.DoesNotContain("[alert]", again.Log);
        }

        [Fact]
        public void WithTheServerDownAndNothingStoredAnAlertSaysSo()
        {
            TestData.NewFolder();
            Environment.SetEnvironmentVariable("QUARIVAN_SERVER", "http://127.0.0.1:1");
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);

            // With no server and nothing stored, the generic error alert shows and the list has no
            // row 0.
            var screen = Screen.WaitFor(phone, "alert ");
            Assert.Contains("alert \"Quarivan\" \"The application has encountered an unknown error.", screen);
            Assert.DoesNotContain("#0", screen);
        }

        [Fact]
        public async Task DownloadingAndDeletingAChapter()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            Screen.WaitFor(phone, "02 Aqua");
            // The top page is cast so the download icon color can be read from its view models.
            var page = (ChaptersPage)Screen.Top(phone);
            string Color(int row) => page.ChapterCellViewModels[row].DownloadIconColor;
            var folder = DataStorage.GetChapter(TestData.Chapter1);

            // The first tap downloads. The wait polls the row's icon color until it changes, and
            // the speaking folder must then exist.
            phone.Execute("tap ChaptersListView#0 DownloadButton");
            Screen.WaitFor(phone, s => Color(0) == "#1A3248");
            Assert.Equal("#1A3248", Color(0));
            Assert.True(Directory.Exists(Path.Combine(folder, "speaking")));

            // A tap on a downloaded chapter asks to delete it instead. Cancel keeps the folder;
            // Yes removes it and resets the color.
            Assert.Contains("Are you sure you want to delete the files for Villa?", phone.Execute("tap ChaptersListView#0 DownloadButton"));
            phone.Execute("answer Cancel");
            Assert.True(Directory.Exists(folder));
            phone.Execute("tap ChaptersListView#0 DownloadButton");
            phone.Execute("answer Yes");
            Assert.False(Directory.Exists(folder));
            Assert.Equal("#999999", Color(0));

            // a tile tap downloads in the background
            phone.Execute("tap ChaptersListView#1 WritingButton");
            // Dismisses the alert raised by the tile tap; the download still finishes, as the
            // color wait shows.
            phone.Execute("answer Okay");
            Screen.WaitFor(phone, s => Color(1) == "#1A3248");
            Assert.Equal("#1A3248", Color(1));
        }

        [Fact]
        public async Task ADownloadWithTheServerDownSaysSoAndEndsTheBusyOverlay()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            Screen.WaitFor(phone, "02 Aqua");

            // The server is made unreachable only after the list loaded, so only the download
            // fails.
            Environment.SetEnvironmentVariable("QUARIVAN_SERVER", "http://127.0.0.1:1");
            phone.Execute("tap ChaptersListView#0 DownloadButton");
            var screen = Screen.WaitFor(phone, "alert ");
            Assert.Contains("alert \"Quarivan\" \"The application has encountered an unknown error.", screen);
            phone.Execute("answer Okay");
            // After the error is dismissed, no busy overlay may still be running and no crash may
            // be logged.
            Assert.DoesNotContain("running", phone.Execute("screen"));
            Assert.DoesNotContain("[crash]", phone.Log);
        }

        [Fact]
        public async Task TheTilesOpenTheirParts()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            Screen.WaitFor(phone, "02 Aqua");

            // Open taps a tile, then dismisses an alert or goes back, so every tap starts again
            // from the chapters page. It returns the tap's output.
            string Open(string tile)
            {
                var shown = phone.Execute("tap ChaptersListView#" + tile);
                phone.Execute(shown.Contains("[alert]") ? "answer Okay" : "back");
                return shown;
            }

            Assert.Contains("[page] ReadingPage \"Villa\"", Open("0 ReadingButton"));
            Assert.Contains("[page] ListeningPage \"Villa\"", Open("0 ListeningButton"));
            Assert.Contains("[page] LessonsPage", Open("0 SpeakingButton"));
            Assert.Contains("[page] DecksPage \"Aqua\"", Open("1 SpeakingButton"));
            Assert.Contains("[alert] \"Quarivan\" \"Coming Soon\"", Open("0 WritingButton"));
            Assert.Contains("[alert] \"Quarivan\" \"Coming Soon\"", Open("1 ListeningButton"));
            // After all the tile taps, the chapters page is still on top.
            Assert.Contains("page ChaptersPage", phone.Execute("screen"));
        }

        [Fact]
        public async Task SharingTheAppGivesTheLinkOfTheCoursesLanguage()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();

            TestData.OpenChapters(phone);
            // The regex needs the link to end at the line end, so the English course shares the
            // base link with no suffix. The Spanish course below adds a language suffix.
            Assert.Matches(@"\[share\] .*https://share\.example/Quarivan\n", phone.Execute("tap ShareButton"));
            phone.Execute("back");
            phone.Execute("back");
            TestData.OpenChapters(phone, "Yo hablo Español");
            Assert.Contains("https://share.example/Quarivan/ES", phone.Execute("tap ShareButton"));
        }
    }
}
