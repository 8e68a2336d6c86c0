/*
 * Drives the speaking lessons of chapter 1 through the phone host. Each test starts a server and a
 * phone, walks from the chapters list to the lessons list and into a lecture, and checks the text
 * dump returned by the "screen" command and the phone log. The static helpers share the usual
 * path: OpenLessons reaches a fully drawn list, OpenLesson gets past the microphone panel on a
 * first pick, and WaitFor polls until the expected text appears or time runs out. WaitFor does not
 * fail on a timeout, so the caller's assertion decides. The last two tests build the lessons
 * service and the device player directly on a fresh folder instead of going through the screens.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Shared.Repositories;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Lessons;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using MediaManager;
using PhoneHost;
using Xunit;

namespace Quarivan.Tests
{
    /// <summary>
    /// Speaking: the lessons list of chapter 1 "Villa" and the lecture of its lessons (lesson 1:
    /// "Salve!" asks at 3 s and replays at 6 s; "Quid agis?" starts at 10 s).
    /// </summary>
    public class LessonsTests
    {
        /// <summary>
        /// The glyph the screen dump shows on the row of the last opened lesson. The tests only
        /// check which row carries it.
        /// </summary>
        private const string Bookmark = "\uF02E";

        private static void OpenLessons(Host phone)
        {
            TestData.OpenChapters(phone);
            // Waiting for the Speak button keeps the tap from landing before the chapter rows
            // exist. Waiting for "Test 02", the last of the four rows, makes sure the whole list
            // is drawn before the speaking data is checked.
            WaitFor(phone, "SpeakingButton", 10);
            phone.Execute("tap ChaptersListView#0 SpeakingButton");
            WaitFor(phone, "\"Test 02\"", 10);
            TestData.WaitForSpeakingData(phone, TestData.Chapter1);
        }

        /// <summary>
        /// A lesson row on a new phone: the microphone panel first, then Accept opens the lecture.
        /// </summary>
        private static void OpenLesson(Host phone, int row)
        {
            // On a phone that has not yet granted the microphone, this pick shows the permissions
            // panel, so Accept is tapped here. Once permission is granted, a plain pick opens the
            // lecture, as the microphone test checks.
            phone.Execute("pick LessonsListView " + row);
            phone.Execute("tap AcceptPermissionsButton");
            WaitFor(phone, "page LecturePage", 5);
        }

        /// <summary>
        /// Lets time pass a quarter second at a time until the screen, or what was printed
        /// meanwhile, shows the text, for at most the given seconds; returns the last of it.
        /// </summary>
        private static string WaitFor(Host phone, string text, double seconds)
        {
            var clock = Stopwatch.StartNew();
            string printed;
            do
            {
                // Each pass lets a quarter second go by and appends the current screen, so text
                // printed during the wait, such as an alert, is matched too. The loop runs at
                // least once even when seconds is zero.
                printed = phone.Execute("wait 0.25") + phone.Execute("screen");
            }
            while (!printed.Contains(text) && clock.Elapsed.TotalSeconds < seconds);
            // Returned even when the text never appeared; callers assert on it.
            return printed;
        }

        [Fact]
        public async Task ListShowsEachLessonFollowedByItsTestAndBookmarksTheLastOpened()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            OpenLessons(phone);

            var screen = phone.Execute("screen");
            // Rows 0 to 3 are expected in this order, so each lesson is directly followed by its
            // test.
            var order = new[] { "\"Lesson 01\"", "\"Test 01\"", "\"Lesson 02\"", "\"Test 02\"" };
            for (var i = 0; i < order.Length; i++)
            {
                Assert.Contains(order[i], Screen.Row(screen, i));
            }
            // No lesson has been opened yet, so no row may carry the bookmark.
            Assert.DoesNotContain(Bookmark, screen);

            // Row 2 is "Lesson 02". After returning from its lecture, that row must carry the
            // bookmark.
            OpenLesson(phone, 2);
            Assert.Contains("[page] LecturePage", phone.Log);
            phone.Execute("back");
            Assert.Contains(Bookmark, Screen.Row(WaitFor(phone, "page LessonsPage", 5), 2));

            // A new lessons page reads the bookmark saved with the chapter that the Speak tap
            // downloaded.
            var clock = Stopwatch.StartNew();
            // Polls for up to 10 s until the stored download record of chapter 1 says its speaking
            // part is saved. The `?.` together with `!= true` keeps waiting while there is no
            // record yet, because null is not true.
            while (new SharedRepository().GetDownloadRecord(TestData.Chapter1)?.Speaking != true && clock.Elapsed.TotalSeconds < 10)
            {
                phone.Execute("wait 0.25");
            }
            phone.Execute("back");
            // Tapping Speak again builds a new lessons page, so the bookmark must now come from
            // storage and not from the previous page.
            phone.Execute("tap ChaptersListView#0 SpeakingButton");
            screen = WaitFor(phone, "\"Test 02\"", 10);
            Assert.Contains(Bookmark, Screen.Row(screen, 2));
            // "Lesson 01" in row 0 was never opened, so only row 2 may show the bookmark.
            Assert.DoesNotContain(Bookmark, Screen.Row(screen, 0));
        }

        [Fact]
        public async Task ListThatCannotBeLoadedAlertsAndGoesBack()
        {
            await using var server = await TestData.StartServer();
            // With the server holding no speaking chapters, the list cannot load. The test expects
            // an error alert, then a return to the chapters page once the alert is answered.
            server.Store.Data.SpeakingChapters.Clear();
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            WaitFor(phone, "SpeakingButton", 10);
            phone.Execute("tap ChaptersListView#0 SpeakingButton");

            Assert.Contains("unknown error", WaitFor(phone, "unknown error", 8));
            phone.Execute("answer Okay");
            Assert.Contains("page ChaptersPage", phone.Execute("screen"));
        }

        [Fact]
        public async Task MicrophonePanelDenyClosesItAndAcceptOpensTheLesson()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            OpenLessons(phone);

            // The first pick on a new phone shows the permissions panel instead of opening the
            // lesson.
            phone.Execute("pick LessonsListView 0");
            Assert.Contains("PermissionsGrid", phone.Execute("screen"));
            phone.Execute("tap DenyPermissionsButton");
            // Gives the panel time to close before the screen is read.
            phone.Execute("wait 0.5");
            var screen = phone.Execute("screen");
            Assert.DoesNotContain("PermissionsGrid", screen);
            Assert.Contains("page LessonsPage", screen);

            OpenLesson(phone, 0);
            Assert.Contains("page LecturePage", phone.Execute("screen"));
            phone.Execute("back");

            // Granted now: the row opens the lesson at once.
            phone.Execute("pick LessonsListView 2");
            Assert.Contains("page LecturePage", phone.Execute("screen"));
            phone.Execute("back");
        }

        [Fact]
        public async Task LectureAsksRecordsReplaysAndGoesOnToTheNextPhrase()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            OpenLessons(phone);
            OpenLesson(phone, 0);

            // RecordButton appears once the first phrase asks the learner, at 3 s, so an 8 s bound
            // leaves room.
            var screen = WaitFor(phone, "RecordButton", 8);
            Assert.Contains("PhraseLabel \"Salve!\"", screen);
            Assert.Contains("\"Hello!\"", screen);
            phone.Execute("tap RecordButton");
            phone.Execute("wait 0.5");
            Assert.Contains("RecordStopButton", phone.Execute("screen"));
            phone.Execute("tap RecordStopButton");

            // Stopping the recording leads to it being played back. Six seconds of polling covers
            // the replay at 6 s.
            Assert.Contains("[secondary] playing recording", WaitFor(phone, "[secondary] playing recording", 6));
            // The second phrase starts at 10 s, so up to 9 more seconds after the replay is enough
            // to reach it.
            screen = WaitFor(phone, "PhraseLabel \"Quid agis?\"", 9);
            Assert.Contains("PhraseLabel \"Quid agis?\"", screen);
            Assert.Contains("\"Quid\"", screen);
            phone.Execute("back");
        }

        [Fact]
        public async Task TappingAWordSaysIt()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            OpenLessons(phone);
            OpenLesson(phone, 0);

            WaitFor(phone, "PhraseLabel \"Salve!\"", 8);
            // The tap returns its own output, so the speech line is checked there. Splitting the
            // assertion leaves the tag between "[speech" and "]" unchecked.
            var said = phone.Execute("tap Salve!");
            Assert.Contains("[speech", said);
            Assert.Contains("] Salve!", said);
            phone.Execute("back");
        }

        [Fact]
        public async Task LeavingTheLectureStopsItsAudio()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            OpenLessons(phone);
            OpenLesson(phone, 0);

            WaitFor(phone, "PhraseLabel \"Salve!\"", 8);
            // Audio is already playing once the lecture shows its first phrase.
            Assert.True(CrossMediaManager.Current.IsPlaying());
            phone.Execute("back");
            // The position is read right after leaving. If it is unchanged 0.5 s later, playback
            // really stopped and did not just report that it was not playing.
            var position = CrossMediaManager.Current.Position;
            phone.Execute("wait 0.5");
            Assert.False(CrossMediaManager.Current.IsPlaying());
            Assert.Equal(position, CrossMediaManager.Current.Position);
        }

        [Fact]
        public async Task LectureWhoseAudioCannotBeReadAlerts()
        {
            await using var server = await TestData.StartServer();
            // Removing the lesson's audio from the server's media makes loading the lecture's
            // audio fail.
            server.Store.Data.Media.Remove("speaking/lessons/la-en-01-lesson-1.wav");
            using var phone = TestData.StartPhone();
            OpenLessons(phone);
            OpenLesson(phone, 0);

            // An open alert is on the screen as well as in the log.
            Assert.Contains("Failed to load the audio file", WaitFor(phone, "Failed to load the audio file", 8));
        }

        [Fact]
        public void AgreeingToRateOnANewPhoneIsKept()
        {
            // A fresh folder holds no earlier answer, so the agreement read back must be the one
            // made in this test.
            TestData.NewFolder();
            var service = new LessonsService(new Course(TargetLanguage.Latin, TaughtIn.English), new SpeakingChapter { Id = TestData.Chapter1 });

            service.OnAgreedToRateApp();

            Assert.True(service.DidAgreeToRateApp());
        }

        [Fact]
        public void WithNoPhraseUnderThePlayheadNoneIsTheLast()
        {
            TestData.NewFolder();
            // The only phrase runs from 1 h to 2 h, so nothing is under a new player's playhead,
            // and IsLastPhrase is expected to answer false.
            var player = new BridaVan.Quarivan.Speaking.Lessons.Device.DevicePlayer(new SpeakingChapter { Id = TestData.Chapter1 }, new Lesson(), null);
            var later = new Phrase { StartsAt = TimeSpan.FromHours(1), EndsAt = TimeSpan.FromHours(2) };

            Assert.False(player.IsLastPhrase(new System.Collections.Generic.List<Phrase> { later }));
        }
    }
}
