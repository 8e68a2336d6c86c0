/*
 * Exercises the reading page of chapter 1 on the phone host. The story is a set of word views,
 * each showing the target word over its translation, narrated from one audio file while the word
 * at the playback position is highlighted. Most tests open the story through OpenStory and drive
 * play, pause, speed, shadowing, font size and the end-of-story prompts with host commands. They
 * read the highlighted word by matching the screen dump in Highlighted, and their waits are
 * bounded by the word timings of the 20 s audio. The last three tests cover staff editing of an
 * illustration and how server refusals reach the user.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BridaVan.Quarivan.Client.Shared.Views.Reading;
using BridaVan.Quarivan.Management.Server;
using BridaVan.Quarivan.Reading.Servers;
using BridaVan.Quarivan.Shared.Models;
using MediaManager;
using PhoneHost;
using Xamarin.Forms;
using Xunit;

namespace Quarivan.Tests
{
    public class PhoneReadingTests
    {
        [Fact]
        public async Task OpeningTheStoryShowsEachWordOverItsTranslation()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);

            // Downloads the chapter first, using fixed waits instead of polling for the download
            // and the page.
            phone.Execute("tap ChaptersListView#0 DownloadButton");
            phone.Execute("wait 3");
            phone.Execute("tap ChaptersListView#0 ReadingButton");
            phone.Execute("wait 2");
            var screen = phone.Execute("screen");

            Assert.Contains("ReadingPage \"Villa\"", screen);
            Assert.Contains("TargetLabel \"villa\"", screen);
            Assert.Contains("NativeLabel \"the house\"", screen);
            // The illustration is expected to load from the running server's media address.
            Assert.Contains("CachedImage source " + server.Url + "/media/reading/la-en-01.png", screen);
        }

        [Fact]
        public async Task OpeningWithTheServerDownAndNothingStoredShowsTheErrorAlert()
        {
            var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            // Waiting for the first chapter row makes sure the list came from the server before it
            // is shut down. The Read tap then finds no server and nothing stored.
            Screen.WaitFor(phone, "#0 ");
            await server.DisposeAsync();

            phone.Execute("tap ChaptersListView#0 ReadingButton");
            phone.Execute("wait 2");

            Assert.Contains("[alert] \"Quarivan\" \"The application has encountered an unknown error.", phone.Log);
        }

        [Fact]
        public async Task PlayHighlightsTheWordUnderThePositionAndPauseStopsIt()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenStory();

            phone.Execute("tap PlayButton");
            // Marcus is expected to be the first word highlighted, within 3 s of Play.
            var first = WaitForHighlighted(phone, "Marcus", 3);
            phone.Execute("wait 2");
            // Two more seconds of narration should have moved the highlight on to another word.
            var second = Highlighted(phone);
            phone.Execute("tap PauseButton");
            phone.Execute("wait 0.3");
            // Read 0.3 s after Pause and again 1.5 s later; equal values show the highlight
            // stopped along with the audio.
            var paused = Highlighted(phone);
            phone.Execute("wait 1.5");

            Assert.Equal("Marcus", first);
            Assert.NotEqual(first, second);
            Assert.Equal(paused, Highlighted(phone));
            // Pausing swaps the Pause button back to Play.
            Assert.Contains("Grid PlayButton", phone.Execute("screen"));
        }

        [Fact]
        public async Task TheSpeedSliderSpeedsUpTheNarration()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenStory();

            phone.Execute("tap PlayButton");
            phone.Execute("set SpeedSlider 1.5");

            // "Villa" (5.8 to 7 s) comes within 5.3 s at 1.5 times (3.9 s); at 1 time it takes 5.8 s.
            var highlighted = WaitForHighlighted(phone, "Villa", 5.3);
            phone.Execute("set SpeedSlider 1");

            Assert.Equal("Villa", highlighted);
        }

        [Fact]
        public async Task ATappedWordIsSpokenAndPlayStartsFromIt()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenStory();

            phone.Execute("tap soror");
            phone.Execute("wait 1");
            // Tapping a word speaks it and also plays only that word's stretch of the audio: 1.2 s
            // from 11.8 s, ending where "soror" ends at 13 s.
            Assert.Contains("[speech it-IT] soror\n[secondary] playing la-en-01.wav from 11.8s for 1.2s", phone.Log);

            // Play then starts from the tapped word, so the next word is reached within 3 s.
            phone.Execute("tap PlayButton");

            // "soror" is 11.8 to 13 s, "Marci." 13 to 14.2 s.
            Assert.Equal("Marci.", WaitForHighlighted(phone, "Marci.", 3));
        }

        [Fact]
        public async Task ShadowingPausesAfterEachWordAndKeepsTheMultiplier()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenStory();

            phone.Execute("tap StartShadowButton");
            phone.Execute("set ShadowSlider 2");
            phone.Execute("wait 4");
            // "Marcus" ends at 2.2 s; the learner then gets 1.2 s times (1 + 2) before "in".
            Assert.Equal("Marcus", Highlighted(phone));
            phone.Execute("wait 3.5");
            // At about 7.5 s that pause has ended, so "in" is highlighted.
            Assert.Equal("in", Highlighted(phone));

            phone.Execute("tap EndShadowButton");
            phone.Execute("back");
            // Reopening the story checks that the multiplier was stored and is shown on the new
            // page.
            phone.Execute("tap ChaptersListView#0 ReadingButton");
            phone.Execute("wait 2");
            phone.Execute("tap StartShadowButton");
            var screen = phone.Execute("screen");
            // The shadowing timer and the media player outlive this phone: stop them for the next test.
            phone.Execute("tap EndShadowButton");
            phone.Execute("back");

            Assert.Contains("ShadowSlider value 2 ", screen);
        }

        [Fact]
        public async Task ShadowingStartedAgainStartsAtTheCurrentWord()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenStory();

            phone.Execute("tap StartShadowButton");
            // Shadowing reaches Marcus and is then ended, so the test can tell whether shadowing
            // restarts from the word after Marcus.
            WaitForHighlighted(phone, "Marcus", 3);
            phone.Execute("tap EndShadowButton");
            phone.Execute("tap PlayButton");
            // "magna" is 7 to 8.2 s; the word after "Marcus" is "in".
            WaitForHighlighted(phone, "magna", 8);
            phone.Execute("tap PauseButton");
            phone.Execute("wait 0.3");
            // Started again while paused on "magna", shadowing is expected to keep that word
            // instead of going back to the word after Marcus.
            phone.Execute("tap StartShadowButton");
            phone.Execute("wait 0.5");
            var highlighted = Highlighted(phone);
            phone.Execute("tap EndShadowButton");
            phone.Execute("back");

            Assert.Equal("magna", highlighted);
        }

        [Fact]
        public async Task TheFontSizeResizesEveryWordAndIsKept()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenStory();

            // Slider value 0.2 is expected to give every word a font size of 20, and the value
            // must survive reopening the page.
            phone.Execute("set FontSizeSlider 0.2");
            phone.Execute("wait 0.5");
            phone.Execute("back");
            phone.Execute("tap ChaptersListView#0 ReadingButton");
            phone.Execute("wait 2");

            Assert.Contains("FontSizeSlider value 0.2 ", phone.Execute("screen"));
            var page = (Page)phone.App.MainPage.Navigation.NavigationStack.Last();
            var labels = page.Descendants().OfType<WordView>().Select(x => x.FindByName<Label>("TargetLabel")).ToList();
            // The story has 14 word views, and each one's TargetLabel is checked.
            Assert.Equal(14, labels.Count);
            Assert.All(labels, x => Assert.Equal(20, x.FontSize));
        }

        [Fact]
        public async Task LeavingWithBackReleasesPlaybackAndTheScreen()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenStory();

            phone.Execute("tap PlayButton");
            phone.Execute("wait 0.5");
            // Playing keeps the screen on, and leaving must release that along with the audio.
            Assert.True(Xamarin.Essentials.DeviceDisplay.KeepScreenOn);
            phone.Execute("back");
            phone.Execute("wait 0.3");

            Assert.False(CrossMediaManager.Current.IsPlaying());
            Assert.False(Xamarin.Essentials.DeviceDisplay.KeepScreenOn);
        }

        [Fact]
        public async Task TheStoryEndAsksForAReviewThenToShare()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenStory();

            // The first time the story ends, the review prompt appears. After Not now, it comes
            // back at the next end.
            PlayLastWord(phone, "ReviewGrid");
            Assert.Contains("ReviewLabel \"Leave us a review\"", phone.Execute("screen"));
            phone.Execute("tap Not now");
            phone.Execute("wait 0.5");
            Assert.DoesNotContain("ReviewGrid", phone.Execute("screen"));

            PlayLastWord(phone, "ReviewGrid");
            phone.Execute("tap YesReviewButton");
            phone.Execute("wait 0.5");
            // Agreeing to review logs a store request.
            Assert.Contains("[store] review requested", phone.Log);

            // With the review agreed, the third end offers sharing instead.
            PlayLastWord(phone, "ShareGrid");
            Assert.Contains("ShareLabel \"Latin is better with friends\"", phone.Execute("screen"));
            phone.Execute("tap YesShareButton");
            Assert.Contains("[share] Let's learn Latin https://", phone.Log);
        }

        [Fact]
        public async Task StaffUpdateOfAnIllustrationReachesTheServer()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenStory();

            // Tapping the illustration opens its staff edit view.
            phone.Execute("tap la-en-01.png");
            phone.Execute("set IllustrationPhoneWidthTextBox 0.8");
            phone.Execute("set IllustrationPhoneHeightTextBox 120");
            phone.Execute("tap UpdatePhoneButton");
            // Waits for the success alert before answering it. The dump is then read before the
            // view is closed, so the edited image is still on it.
            Screen.WaitFor(phone, "alert \"Quarivan\" \"Success\"");
            phone.Execute("answer Okay");
            var screen = phone.Execute("screen");
            phone.Execute("tap CloseIllustrationButton");

            Assert.Contains("[alert] \"Quarivan\" \"Success\"", phone.Log);
            Assert.Contains("CachedImage _selectedCachedImage", screen);
            var page = (Page)phone.App.MainPage.Navigation.NavigationStack.Last();
            // The page's single cached image must take the new height straight away.
            Assert.Equal(120, page.Descendants().OfType<FFImageLoading.Forms.CachedImage>().Single().HeightRequest);
            Assert.DoesNotContain("IllustrationUpdateView", phone.Execute("screen"));
            // Reads the chapter back from the reading server. The update raised its version to 2
            // and stored the new phone width and height.
            var reading = await new ReadingServer().GetReading(new Chapter { Id = TestData.Chapter1 }, 1);
            Assert.Equal(2, reading.ReadingChapter.Version);
            Assert.Equal((0.8, 120.0), (reading.Illustrations[0].Phone_Width, reading.Illustrations[0].Phone_Height));
        }

        [Fact]
        public async Task AStaffUpdateTheServerRefusesShowsItsMessage()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenStory();

            phone.Execute("tap la-en-01.png");
            // An index of "x" is refused by the server. Its exception text is expected in an
            // alert, with no success message and no crash.
            phone.Execute("set IllustrationIndexTextBox x");
            phone.Execute("tap UpdatePhoneButton");
            phone.Execute("wait 0.5");

            Assert.Contains("[alert] \"Quarivan\" \"System.Exception: Invalid index 'x'", phone.Log);
            Assert.DoesNotContain("Success", phone.Log);
            Assert.DoesNotContain("[crash]", phone.Log);
        }

        [Fact]
        public async Task AManagementCallTheServerRefusesThrowsWithItsMessage()
        {
            await using var server = await TestData.StartServer();
            // A new Guid matches no word, so the server refuses the update and the call throws
            // with the server's message.
            var id = Guid.NewGuid();

            var error = await Assert.ThrowsAsync<Exception>(() => new ManagementServer().Update(id, "a", "b", "00:00:01", "00:00:02", "1"));

            Assert.Equal($"Unknown word {id}", error.Message);
        }

        /// <summary>
        /// Opens chapter 1's story from its Read tile, without downloading it first.
        /// </summary>
        private static Host OpenStory()
        {
            // The phone is returned without being disposed; each caller owns it through using.
            var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            Screen.WaitFor(phone, "#0 ");
            phone.Execute("tap ChaptersListView#0 ReadingButton");
            // The Play button showing marks the story as loaded.
            Screen.WaitFor(phone, "Grid PlayButton");
            return phone;
        }

        /// <summary>
        /// The last word (16.6 s) to the end of the 20 s audio, until the prompt shows.
        /// </summary>
        private static void PlayLastWord(Host phone, string prompt)
        {
            // Tapping the last word moves the playback start to it, as the tapped-word test shows,
            // so Play reaches the end of the audio within a few seconds.
            phone.Execute("tap amat.");
            phone.Execute("tap PlayButton");
            Screen.WaitFor(phone, prompt);
        }

        /// <summary>
        /// The highlighted word once it is the one waited for, or after the given seconds.
        /// </summary>
        private static string WaitForHighlighted(Host phone, string word, double seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            var highlighted = Highlighted(phone);
            // Polls every 0.1 s and returns the last word seen even on a mismatch, so the caller's
            // assertion reports what was highlighted.
            while (highlighted != word && clock.Elapsed.TotalSeconds < seconds)
            {
                phone.Execute("wait 0.1");
                highlighted = Highlighted(phone);
            }
            return highlighted;
        }

        private static string Highlighted(Host phone)
        {
            // Captures the text of the TargetLabel that is directly followed, across whitespace,
            // by a Grid Highlighter. When no word is highlighted, the failed match yields an empty
            // string.
            return Regex.Match(phone.Execute("screen"), "TargetLabel \"([^\"]*)\"\\s+Grid Highlighter").Groups[1].Value;
        }
    }
}
