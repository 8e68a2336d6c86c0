/*
 * Drives the tablet's reading screen through a host started with tablet set to true, against a
 * fresh test server for each test. Most tests call OpenStory, which taps the Roman flag, picks a
 * chapter and waits for its last word. They then act with tap, set, pick and answer commands and
 * check the "screen" output, the log or the shared media player. Kept settings, such as the native
 * language and the font size, are checked by starting a second host after the first is disposed.
 * PlayTheLastWord plays from the last word to the end so the review or share prompt appears.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using MediaManager;
using PhoneHost;
using Xunit;

namespace Quarivan.Tests
{
    /// <summary>The tablet's reading screen, through the host started as a tablet.</summary>
    public class TabletReadingTests
    {
        /// <summary>
        /// The side image line sits under SidePicturesContent with this indentation. The server's
        /// media URL is appended to it so the assert finds a side illustration at that nesting.
        /// </summary>
        const string Side = "SidePicturesContent\n      CachedImage source ";

        [Fact]
        public async Task StartShowsTheStoredLanguageAndDimsTheControls()
        {
            await using var server = await TestData.StartServer();
            using var tablet = TestData.StartPhone(tablet: true);

            var screen = tablet.Execute("screen");
            Assert.Contains("NativeLanguageLabel \"English\"", screen);
            Assert.Contains("NativeLanguageImage source BridaVan.Quarivan.Client.Images.USFlag.png", screen);
            Assert.Contains("QuarivanImage source BridaVan.Quarivan.Client.Images.Quarivan.png", screen);
            // With English stored as the native language, no American flag button is shown; it
            // appears after switching to Spanish.
            Assert.DoesNotContain("AmericanFlagButton", screen);

            // With no story open, these taps must show no control panel and no pause button.
            tablet.Execute("tap SpeedButton");
            tablet.Execute("tap FontSizeButton");
            tablet.Execute("tap PlayButton");
            screen = tablet.Execute("screen");
            Assert.DoesNotContain("Controls", screen);
            Assert.DoesNotContain("PauseButton", screen);
        }

        [Fact]
        public async Task AFlagOpensItsCoursesChaptersAndTappedAgainClosesThem()
        {
            await using var server = await TestData.StartServer();
            using var tablet = TestData.StartPhone(tablet: true);

            tablet.Execute("tap RomanFlagButton");
            // Waiting for row 1 ensures the chapter list holds both chapters before its labels are
            // checked.
            var screen = Screen.WaitFor(tablet, "#1 ");
            Assert.Contains("NavigationTitle \"Latin\"", screen);
            Assert.Contains("Label \"01 Villa\"", screen);
            Assert.Contains("Label \"02 Aqua\"", screen);
            Assert.Contains("LatinCourseHighlighter", screen);

            // A second tap on the same flag closes the navigation section.
            tablet.Execute("tap RomanFlagButton");
            Assert.DoesNotContain("NavigationSection", tablet.Execute("screen"));
        }

        [Fact]
        public async Task AChapterWithoutReadingIsComingSoon()
        {
            await using var server = await TestData.StartServer();
            using var tablet = TestData.StartPhone(tablet: true);
            tablet.Execute("tap NativeLanguageButton");
            tablet.Execute("answer Yo hablo español");

            tablet.Execute("tap AmericanFlagButton");
            Screen.WaitFor(tablet, "#0 ");
            // Row 0 of this course has no reading, so picking it shows the coming-soon alert in
            // Spanish.
            Assert.Contains("[alert] \"Quarivan\" \"Próximamente\"", tablet.Execute("pick ChapterListView 0"));
        }

        [Fact]
        public async Task AChapterShowsItsStoryWithCentreAndSideIllustrations()
        {
            await using var server = await TestData.StartServer();
            using var tablet = OpenStory(0, "amat.");

            var screen = tablet.Execute("screen");
            // The title and author labels are adjacent, and each word's native meaning is nested
            // under its target label.
            Assert.Contains("Label \"Villa\"\n        Label \"By Elena R. Castillo\"", screen);
            Assert.Contains("TargetLabel \"villa\"\n          Label NativeLabel \"the house\"", screen);
            Assert.Contains(Side + server.Url + "/media/reading/la-en-01.png", screen);
            // The output of the tap and of the screen are joined, so the panel is found in either.
            Assert.Contains("SpeedControls", tablet.Execute("tap SpeedButton") + tablet.Execute("screen"));

            tablet.Execute("tap RomanFlagButton");
            tablet.Execute("pick ChapterListView 1");
            screen = Screen.WaitFor(tablet, "\"exspectat.\"");
            // Chapter 2 shows its illustration between the title and the author line, marked as
            // tappable.
            Assert.Contains("Label \"Aqua\"\n        CachedImage source " + server.Url + "/media/reading/la-en-02.png (tap)\n        Label \"By", screen);
        }

        [Fact]
        public async Task PlayFollowsTheWordsAndTheSpeedAndFontPanelsWork()
        {
            await using var server = await TestData.StartServer();
            // The first host is disposed at the end of this block, before a second one checks that
            // font size 0.2 was kept.
            using (var tablet = OpenStory(0, "amat."))
            {
                tablet.Execute("tap PlayButton");
                tablet.Execute("wait 1.5");
                var screen = tablet.Execute("screen");
                Assert.Contains("PauseButton", screen);
                Assert.Contains("Grid Highlighter", screen);
                tablet.Execute("tap PauseButton");
                tablet.Execute("wait 0.3");
                Assert.False(CrossMediaManager.Current.IsPlaying());

                tablet.Execute("tap SpeedButton");
                tablet.Execute("set SpeedSlider 1.5");
                // The speed slider sets the shared player's speed directly, so 1.5 is read back
                // from the player.
                Assert.Equal(1.5f, CrossMediaManager.Current.Speed);
                tablet.Execute("tap DismissSpeedControlButton");
                tablet.Execute("tap FontSizeButton");
                tablet.Execute("set FontSizeSlider 0.2");
                tablet.Execute("wait 0.3");
                tablet.Execute("tap DismissFontSizeControlButton");
                Assert.DoesNotContain("Controls", tablet.Execute("screen"));
            }

            using var again = OpenStory(0, "amat.");
            again.Execute("tap FontSizeButton");
            // The trailing space makes the match end at the value, so "0.2" cannot match a longer
            // number.
            Assert.Contains("Slider FontSizeSlider value 0.2 ", again.Execute("screen"));
        }

        [Fact]
        public async Task TheSpeedPanelStartsShadowingAndTheShadowPanelWorks()
        {
            await using var server = await TestData.StartServer();
            using var tablet = OpenStory(0, "amat.");

            tablet.Execute("tap SpeedButton");
            // Shadowing is started from the speed panel. The wait ends once playback is
            // highlighting words.
            tablet.Execute("tap StartShadowButton");
            var screen = Screen.WaitFor(tablet, "Grid Highlighter");
            Assert.Contains("ShowShadowControlsButton", screen);
            Assert.Contains("Grid ShadowControls", screen);
            tablet.Execute("set ShadowSlider 2");
            // The trailing space makes the match end at the value; the reset button brings the
            // slider back to 0.
            Assert.Contains("ShadowSlider value 2 ", tablet.Execute("screen"));
            tablet.Execute("tap ShadowResetButton");
            Assert.Contains("ShadowSlider value 0 ", tablet.Execute("screen"));
            tablet.Execute("tap DismissShadowControlButton");
            Assert.DoesNotContain("Grid ShadowControls", tablet.Execute("screen"));
            tablet.Execute("tap ShowShadowControlsButton");
            Assert.Contains("Grid ShadowControls", tablet.Execute("screen"));

            // Pausing ends shadowing, so no shadow control remains on screen.
            tablet.Execute("tap PauseButton");
            tablet.Execute("wait 0.5");
            Assert.DoesNotContain("Shadow", tablet.Execute("screen"));
        }

        [Fact]
        public async Task ATappedWordIsSpokenAndPlayStartsFromIt()
        {
            await using var server = await TestData.StartServer();
            using var tablet = OpenStory(0, "amat.");

            // The wait's output is included because the spoken word and the playback entry are
            // logged during it. The Latin word is spoken with the it-IT voice, and the story audio
            // seeks to the word at 3.4 s.
            var said = tablet.Execute("tap villa") + tablet.Execute("wait 1.5");
            Assert.Contains("[speech it-IT] villa", said);
            Assert.Contains("playing la-en-01.wav from 3.4s", said);

            tablet.Execute("tap PlayButton");
            tablet.Execute("wait 0.3");
            // Play continues from the tapped word, not from the start.
            Assert.True(CrossMediaManager.Current.Position >= TimeSpan.FromSeconds(3.4));
        }

        [Fact]
        public async Task TappingTheReadingAreaOrTheListBackgroundClosesThePanels()
        {
            await using var server = await TestData.StartServer();
            using var tablet = OpenStory(0, "amat.");

            tablet.Execute("tap SpeedButton");
            // A tap on the reading area closes the speed panel, and a tap on the list background
            // closes the chapter list.
            tablet.Execute("tap ReadingSection");
            Assert.DoesNotContain("SpeedControls", tablet.Execute("screen"));

            tablet.Execute("tap RomanFlagButton");
            tablet.Execute("tap NavigationSectionBackground");
            Assert.DoesNotContain("NavigationSection", tablet.Execute("screen"));
        }

        [Fact]
        public async Task SwitchingTheLanguageChangesTheHeaderClearsThePageAndIsKept()
        {
            await using var server = await TestData.StartServer();
            using (var tablet = OpenStory(0, "amat."))
            {
                tablet.Execute("tap NativeLanguageButton");
                // Switching to Spanish changes the label, flag and logo, shows the American flag
                // and clears the open story and the course highlight.
                tablet.Execute("answer Yo hablo español");
                var screen = tablet.Execute("screen");
                Assert.Contains("NativeLanguageLabel \"Español\"", screen);
                Assert.Contains("NativeLanguageImage source BridaVan.Quarivan.Client.Images.MexicoFlag.png", screen);
                    Assert.Contains("QuarivanImage source BridaVan.Quarivan.Client.Images.Quarivan-es.png", screen);
                Assert.Contains("AmericanFlagButton", screen);
                Assert.DoesNotContain("TargetLabel", screen);
                    Assert.DoesNotContain("CourseHighlighter", screen);
            }

            // A new host started after the first one was disposed still shows Spanish, so the
            // choice was stored.
            using var again = TestData.StartPhone(tablet: true);
            Assert.Contains("NativeLanguageLabel \"Español\"", again.Execute("screen"));
        }

        [Fact]
        public async Task AChapterReadGetsADeleteButtonThatDeletesIt()
        {
            await using var server = await TestData.StartServer();
            using var tablet = OpenStory(0, "amat.");

            tablet.Execute("tap RomanFlagButton");
            // Chapter 1 was read, so its row now shows a delete button.
            Screen.WaitFor(tablet, "DownloadButton");
            var asked = tablet.Execute("tap ChapterListView#0 DownloadButton");
            Assert.Contains("[alert] \"Quarivan\" \"Are you sure you want to delete the files for Villa?\"", asked);
            tablet.Execute("answer Yes");

            // After Yes, the button is gone and the chapter's folder, named by its id under the
            // data folder from the environment variable, no longer exists.
            Assert.DoesNotContain("DownloadButton", tablet.Execute("screen"));
            var folder = Environment.GetEnvironmentVariable("QUARIVAN_DATA");
            Assert.False(Directory.Exists(Path.Combine(folder, TestData.Chapter1.ToString())));
        }

        [Fact]
        public async Task AtTheEndTheReviewPromptIsDismissedOrRequestsAReview()
        {
            await using var server = await TestData.StartServer();
            using var tablet = OpenStory(0, "amat.");

            // "Not now" closes the prompt without logging a store request; playing to the end
            // again and answering yes logs the review request.
            Assert.Contains("ReviewLabel \"Leave us a review\"", PlayTheLastWord(tablet, "ReviewGrid"));
            tablet.Execute("tap NotNowReviewButton");
            tablet.Execute("wait 0.5");
            Assert.DoesNotContain("ReviewGrid", tablet.Execute("screen"));
            Assert.DoesNotContain("[store]", tablet.Log);

            PlayTheLastWord(tablet, "ReviewGrid");
            Assert.Contains("[store] review requested", tablet.Execute("tap YesReviewButton") + tablet.Execute("wait 0.5"));
            Assert.DoesNotContain("ReviewGrid", tablet.Execute("screen"));
        }

        [Fact]
        public async Task AfterAReviewTheEndAsksToShareTheCourse()
        {
            await using var server = await TestData.StartServer();
            using var tablet = OpenStory(0, "amat.");
            // Once a review has been requested, the end of the story shows the share prompt
            // instead.
            PlayTheLastWord(tablet, "ReviewGrid");
            tablet.Execute("tap YesReviewButton");
            tablet.Execute("wait 0.5");

            Assert.Contains("ShareLabel \"Latin is better with friends\"", PlayTheLastWord(tablet, "ShareGrid"));
            tablet.Execute("tap NotNowShareButton");
            tablet.Execute("wait 0.5");
            Assert.DoesNotContain("ShareGrid", tablet.Execute("screen"));

            PlayTheLastWord(tablet, "ShareGrid");
            Assert.Contains("[share] Let's learn Latin ", tablet.Execute("tap YesShareButton") + tablet.Execute("wait 0.5"));
            Assert.DoesNotContain("ShareGrid", tablet.Execute("screen"));
        }

        [Fact]
        public async Task AnIllustrationOpensItsFormWhichSendsEachPlatformsPlacement()
        {
            await using var server = await TestData.StartServer();
            using var tablet = OpenStory(1, "exspectat.");

            // Tapping the illustration opens its form, filled with the file name and its current
            // tablet placement and width.
            tablet.Execute("tap la-en-02.png");
            var screen = tablet.Execute("screen");
            Assert.Contains("IllustrationFileTextBox \"la-en-02.png\"", screen);
            Assert.Contains("IllustrationTabletTextBox \"Center\"", screen);
            Assert.Contains("IllustrationTabletWidthTextBox \"0.3\"", screen);

            // Each tuple gives the platform that names the update button, the entry to set and its
            // new value. Every update must show a success alert, which is dismissed before the
            // next one.
            foreach (var (platform, entry, value) in new[] { ("Tablet", "IllustrationTabletTextBox", "Side"), ("Windows", "IllustrationWindowsWidthTextBox", "300"), ("Mac", "IllustrationMacHeightTextBox", "200") })
            {
                tablet.Execute($"set {entry} {value}");
                tablet.Execute($"tap Update{platform}Button");
                Assert.Contains("alert \"Quarivan\" \"Success\"", Screen.WaitFor(tablet, "alert \"Quarivan\" \"Success\""));
                tablet.Execute("answer Okay");
            }
            tablet.Execute("tap CloseIllustrationButton");
            Assert.DoesNotContain("IllustrationUpdateView", tablet.Execute("screen"));

            // The pause gives the saves time to reach the server before the chapter is fetched
            // from its reading endpoint.
            tablet.Execute("wait 0.5");
            using var http = new HttpClient();
            var reading = await http.GetStringAsync($"{server.Url}/api/Reading/Chapters/{TestData.Chapter2}/version/0");
            // The tablet placement changes to Side while its width stays 0.3; the other platforms'
            // numbers come back serialized as doubles.
            Assert.Contains("\"Tablet\":\"Side\",\"Tablet_Width\":0.3", reading);
            Assert.Contains("\"Windows_Width\":300.0", reading);
            Assert.Contains("\"Mac_Height\":200.0", reading);
        }

        [Fact]
        public async Task TheChapterListFromAServerThatIsDownAlertsAndLeavesTheFlagsWorking()
        {
            // The server is started and disposed at once, so nothing answers at its address when
            // the tablet asks for chapters.
            var server = await TestData.StartServer();
            await server.DisposeAsync();
            using var tablet = TestData.StartPhone(tablet: true);

            tablet.Execute("tap RomanFlagButton");
            Screen.WaitFor(tablet, "alert ");
            // After the error is dismissed, a second flag tap must not show a navigation section.
            Assert.Contains("[alert] \"Quarivan\" \"The application has encountered an unknown error.", tablet.Log);
            tablet.Execute("answer Okay");

            tablet.Execute("tap RomanFlagButton");
            Assert.DoesNotContain("NavigationSection", tablet.Execute("screen"));
        }

        #region Helpers

        /// <summary>Starts the tablet and opens a Latin chapter until its last word shows.</summary>
        static Host OpenStory(int row, string lastWord)
        {
            // The caller owns the returned host and disposes it, as the tests do with using.
            var tablet = TestData.StartPhone(tablet: true);
            tablet.Execute("tap RomanFlagButton");
            // Waiting for row 1 ensures the list holds both chapters before a row is picked.
            Screen.WaitFor(tablet, "#1 ");
            tablet.Execute($"pick ChapterListView {row}");
            Screen.WaitFor(tablet, $"TargetLabel \"{lastWord}\"");
            tablet.Execute("wait 0.5");
            return tablet;
        }

        /// <summary>Plays the story from its last word to the end, where the prompt shows.</summary>
        static string PlayTheLastWord(Host tablet, string prompt)
        {
            // "amat." is chapter 1's last word, so this helper expects chapter 1 to be open. The
            // tap seeks to that word, and the 1.5 s wait lets its speech end before play runs to
            // the end.
            tablet.Execute("tap amat.");
            tablet.Execute("wait 1.5");
            tablet.Execute("tap PlayButton");
            return Screen.WaitFor(tablet, prompt);
        }

        #endregion
    }
}
