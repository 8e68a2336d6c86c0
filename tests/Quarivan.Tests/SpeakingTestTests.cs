/*
 * Drives the chapter 1 speaking test from start to finish through the phone host, with a fresh
 * test server started for each test. Each test reaches the test page with StartTest, which opens
 * the chapters, taps the first chapter's speaking button and picks row 1 of the lessons list. The
 * helpers then poll the shared media player's playing state and position against the marks in the
 * class summary. Answers are given by tapping the record button and sending "say" commands.
 * Results are read from the "screen" output, the phone's log and the server's store, and every
 * timing loop has a fixed maximum count.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MediaManager;
using PhoneHost;
using Xunit;

namespace Quarivan.Tests
{
    /// <summary>
    /// A speaking test of chapter 1: test 1 asks "Salve!" (1 s, stops at 4 s, its answer "Hello"
    /// ends at 6 s) and "Quid agis?" (7.5 s, stops at 10.5 s, "How are you").
    /// </summary>
    public class SpeakingTestTests
    {
        /// <summary>
        /// The static current media manager, read directly by the tests, so the asserts on playing
        /// and position see the same player the phone drives.
        /// </summary>
        static IMediaManager Player => CrossMediaManager.Current;

        /// <summary>
        /// Position as a double in seconds, compared against the question marks: start at 1 s, stop
        /// at 4 s and second question at 7.5 s.
        /// </summary>
        static double Seconds => Player.Position.TotalSeconds;

        /// <summary>
        /// From the welcome page to the first test of chapter 1 (row 1 of the lessons list).
        /// </summary>
        static void OpenTest(Host phone)
        {
            // Waits for the first chapter's title before tapping row 0 of the chapters list, so
            // the tap goes to a list that already shows its rows.
            Screen.WaitFor(phone, "\"01 Villa\"");
            phone.Execute("tap ChaptersListView#0 SpeakingButton");
            // Blocks until the speaking data of chapter 1 is reported ready before the lessons
            // page is used.
            TestData.WaitForSpeakingData(phone, TestData.Chapter1);
            PickTest(phone);
        }

        /// <summary>
        /// Used both by OpenTest and by tests that return to the lessons page and reopen the test,
        /// so it expects the lessons page to be on top.
        /// </summary>
        static void PickTest(Host phone)
        {
            Screen.WaitFor(phone, "\"Test 01\"");
            phone.Execute("pick LessonsListView 1");
            // The total label reading 2 confirms that the test page loaded with its two questions.
            // The 0.3 s pause after it gives playback time to begin before callers assert on the
            // player.
            Screen.WaitFor(phone, "TotalTotalLabel \"2\"");
            phone.Execute("wait 0.3");
        }

        static Host StartTest()
        {
            // The order matters: the phone is started, the chapters are opened, and only then is
            // the test itself reached.
            var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            OpenTest(phone);
            return phone;
        }

        /// <summary>
        /// Lets the first question play until it pauses at its stop mark, for at most 6 s.
        /// </summary>
        static void WaitForTheQuestionToStop(Host phone)
        {
            // The first 2.5 s cover most of the question, which runs from 1 s to 4 s. After that,
            // up to 35 polls of 0.1 s wait for the pause, so the total wait is at most 2.5 + 3.5 =
            // 6 s.
            phone.Execute("wait 2.5");
            for (var i = 0; i < 35 && Player.IsPlaying(); i++)
            {
                phone.Execute("wait 0.1");
            }
        }

        /// <summary>
        /// Waits until the answer's feedback has ended and the second question plays (from 7.5 s),
        /// for at most 6 s.
        /// </summary>
        static void WaitForTheSecondQuestion(Host phone)
        {
            // The loop ends only when the player is playing and has reached 7.5 s. The pause after
            // the first answer and the feedback sound do not end it. 60 polls of 0.1 s give the 6
            // s bound.
            for (var i = 0; i < 60 && !(Player.IsPlaying() && Seconds >= 7.5); i++)
            {
                phone.Execute("wait 0.1");
            }
        }

        /// <summary>
        /// The first tap asks for the speech permission, as on a new phone; the next one records.
        /// </summary>
        static void Record(Host phone)
        {
            // The whole log is searched, so the extra permission tap happens only once per phone.
            // A second Record call in the same test taps just once.
            if (!phone.Log.Contains("[listening"))
            {
                phone.Execute("tap RecordButton");
            }
            // Fails the test unless the tap's output reports English listening with its prompt,
            // meaning recording really started.
            Assert.Contains("[listening en-US] Habla en inglés", phone.Execute("tap RecordButton"));
        }

        /// <summary>
        /// Shared by the end-of-test test, both to wait for this alert and to find it again after
        /// reopening.
        /// </summary>
        const string EndOfTest = "alert \"Quarivan\" \"That's the end of the test. Do you want to start all over?\"";

        [Fact]
        public async Task OpeningATestPlaysItsFirstQuestionFromItsStart()
        {
            await using var server = await TestData.StartServer();
            using var phone = StartTest();

            var screen = phone.Execute("screen");

            Assert.Contains("TestPage \"Latin Villa\"", screen);
            Assert.Contains("TeacherImage source BridaVan.Quarivan.Client.Images.teacher_test.png", screen);
            Assert.Contains("TotalTotalLabel \"2\"", screen);
            Assert.Contains("TotalCorrectLabel \"0\"", screen);
            Assert.True(Player.IsPlaying(), "the question plays");
            // The question starts at 1 s and setup ends soon after, so the position is expected
            // below 3 s, well before the 4 s stop.
            Assert.InRange(Seconds, 1.0, 3.0);
        }

        [Fact]
        public async Task TheQuestionPausesAtItsStopAndTheTeacherReplaysIt()
        {
            await using var server = await TestData.StartServer();
            using var phone = StartTest();

            WaitForTheQuestionToStop(phone);
            Assert.False(Player.IsPlaying(), "the question waits for the answer");
            // The stop mark is 4 s; the extra 0.25 s allows for the 0.1 s poll step and the time
            // the pause takes.
            Assert.InRange(Seconds, 4.0, 4.25);

            phone.Execute("tap TeacherGrid");
            phone.Execute("wait 0.3");
            Assert.True(Player.IsPlaying(), "tapping the teacher replays the question");
            // A replay starts again at the question's 1 s start, so within 0.3 s the position is
            // between 1 and 2 s.
            Assert.InRange(Seconds, 1.0, 2.0);
        }

        [Fact]
        public async Task TheRightAnswerPlaysTheRightSoundScoresAndGoesOn()
        {
            await using var server = await TestData.StartServer();
            using var phone = StartTest();
            WaitForTheQuestionToStop(phone);

            Record(phone);
            // The extra spaces and mixed case are deliberate: the answer must still be scored
            // right against "Hello", so the comparison has to ignore case and spacing.
            var said = phone.Execute("say  HeL lo ");
            phone.Execute("wait 0.3");
            var screen = phone.Execute("screen");

            Assert.Contains("[sound] right", said);
            Assert.Contains("SuccessView", screen);
            Assert.Contains("TotalCorrectLabel \"1\"", screen);
            Assert.Contains("TotalWrongLabel \"0\"", screen);
            Assert.Contains("Correct_050.png", screen);
            WaitForTheSecondQuestion(phone);
            Assert.True(Player.IsPlaying(), "the next question plays");
            // After a right answer, playback goes on to the second question at 7.5 s; 9 s leaves
            // room for the polling delay.
            Assert.InRange(Seconds, 7.5, 9.0);
        }

        [Fact]
        public async Task AWrongAnswerIsSentAndTheCorrectAnswerPlaysWithThePronunciator()
        {
            await using var server = await TestData.StartServer();
            using var phone = StartTest();
            WaitForTheQuestionToStop(phone);

            Record(phone);
            var said = phone.Execute("say goodbye");
            phone.Execute("wait 0.3");
            var screen = phone.Execute("screen");

            Assert.Contains("[sound] wrong", said);
            Assert.Contains("FailedView", screen);
            Assert.Contains("TotalWrongLabel \"1\"", screen);
            Assert.Contains("Wrong_050.png", screen);
            // The trailing newline matches only the plain image line, not the "(transparent)" form
            // checked at the end of this test.
            screen = Screen.WaitFor(phone, "PronunciatorImage source BridaVan.Quarivan.Client.Images.marcus.png\n");
            Assert.Contains("PronunciatorImage source BridaVan.Quarivan.Client.Images.marcus.png\n", screen);
            Assert.True(Player.IsPlaying(), "the correct answer plays");
            // Between 4 and 6 s the player is in the correct answer "Hello", which ends at 6 s.
            Assert.InRange(Seconds, 4.0, 6.0);
            // Exactly one wrong answer reaches the server store, carrying the first question's id
            // and the exact text that was said.
            var wrong = Assert.Single(server.Store.WrongAnswers);
            Assert.Equal(new Guid("b0000000-0000-4000-8000-000000000001"), wrong.QuestionId);
            Assert.Equal("goodbye", wrong.Text);

            WaitForTheSecondQuestion(phone);
            Assert.InRange(Seconds, 7.5, 9.0);
            // Once the second question plays, the pronunciator image is shown as transparent.
            Assert.Contains("marcus.png (transparent)", Screen.WaitFor(phone, "marcus.png (transparent)"));
        }

        [Fact]
        public async Task BackLetsTheScreenSleepAndTheResultsComeBackOnReopening()
        {
            await using var server = await TestData.StartServer();
            using var phone = StartTest();
            // Xamarin.Essentials' KeepScreenOn is read directly to check the display setting the
            // page applies while a test is open.
            Assert.True(Xamarin.Essentials.DeviceDisplay.KeepScreenOn, "the screen stays on during the test");

            // Recording starts here without waiting for the question's stop, so the answer is
            // given while the question may still be playing.
            Record(phone);
            phone.Execute("say hello");
            WaitForTheSecondQuestion(phone);
            Assert.Contains("[page] LessonsPage", phone.Execute("back"));
            phone.Execute("wait 0.3");
            Assert.False(Xamarin.Essentials.DeviceDisplay.KeepScreenOn, "the screen may sleep again");
            Assert.False(Player.IsPlaying(), "the test stops playing");

            // Reopening restores the saved state: a score of 1 and playback resuming at the second
            // question.
            PickTest(phone);
            var screen = phone.Execute("screen");
            Assert.Contains("TotalCorrectLabel \"1\"", screen);
            Assert.Contains("Correct_050.png", screen);
            Assert.InRange(Seconds, 7.5, 9.0);
        }

        [Fact]
        public async Task AtTheEndTheLearnerLeavesOrStartsOver()
        {
            await using var server = await TestData.StartServer();
            using var phone = StartTest();
            Record(phone);
            phone.Execute("say hello");
            WaitForTheSecondQuestion(phone);
            // The log already holds a listening entry, so this Record taps the button only once.
            Record(phone);
            phone.Execute("say how are you");
            Assert.Contains(EndOfTest, Screen.WaitFor(phone, EndOfTest));

            // "No" leaves to the lessons page. Reopening still shows 2 correct and the end alert,
            // so a finished test stays finished.
            Assert.Contains("[page] LessonsPage", phone.Execute("answer No"));
            PickTest(phone);
            var screen = phone.Execute("screen");
            Assert.Contains("TotalCorrectLabel \"2\"", screen);
            Assert.Contains(EndOfTest, screen);

            // "Yes" resets the score and replays the first question from its 1 s start.
            phone.Execute("answer Yes");
            phone.Execute("wait 0.3");
            screen = phone.Execute("screen");
            Assert.Contains("TotalCorrectLabel \"0\"", screen);
            Assert.Contains("Correct_000.png", screen);
            Assert.True(Player.IsPlaying(), "the first question plays again");
            Assert.InRange(Seconds, 1.0, 2.0);

            // Leaving and reopening after a restart keeps the reset score of 0.
            phone.Execute("back");
            PickTest(phone);
            Assert.Contains("TotalCorrectLabel \"0\"", phone.Execute("screen"));
        }

        [Fact]
        public async Task RecognitionThatHearsNothingAlertsAndListensNoMore()
        {
            await using var server = await TestData.StartServer();
            using var phone = StartTest();
            WaitForTheQuestionToStop(phone);

            Record(phone);
            // A teacher tap while listening must not replay the question.
            phone.Execute("tap TeacherGrid");
            phone.Execute("wait 0.3");
            Assert.False(Player.IsPlaying(), "no replay while listening");

            // Stopping with nothing said logs the end of listening, shows the error alert and does
            // not count a wrong answer.
            var stopped = phone.Execute("tap RecordStopButton");
            phone.Execute("wait 0.3");
            var screen = phone.Execute("screen");
            Assert.Contains("[listening ended] nothing was heard", stopped);
            Assert.Contains("alert \"Quarivan\" \"An error occurred while attempt to understand speech\"", screen);
            Assert.Contains("TotalWrongLabel \"0\"", screen);

            // After the alert is dismissed, listening is over, so the teacher tap replays again;
            // the log must hold no crash entry.
            phone.Execute("answer Okay");
            phone.Execute("tap TeacherGrid");
            phone.Execute("wait 0.3");
            Assert.True(Player.IsPlaying(), "the question replays once listening has ended");
            Assert.DoesNotContain("[crash]", phone.Log);
        }

        [Fact]
        public async Task ATestThatWasLeftDoesNotAlertForTheNextTestsAudio()
        {
            await using var server = await TestData.StartServer();
            // Removing this media entry from the server makes loading that audio fail.
            server.Store.Data.Media.Remove("speaking/tests/la-en-01-test-2.wav");
            using var phone = StartTest();
            // The opened test is left at once, so its page is no longer on top when the next test
            // is picked.
            phone.Execute("back");

            // Only log text written after this length is searched, so alerts logged earlier are
            // ignored.
            var mark = phone.Log.Length;
            phone.Execute("pick LessonsListView 3");
            // Polls for up to 30 × 0.2 s = 6 s for the first alert. The extra 0.5 s afterwards
            // gives a second alert time to appear before the count.
            for (var i = 0; i < 30 && !phone.Log.Substring(mark).Contains("[alert]"); i++)
            {
                phone.Execute("wait 0.2");
            }
            phone.Execute("wait 0.5");
            // Exactly one audio-load alert: the test that was left must not raise its own alert.
            Assert.Single(Regex.Matches(phone.Log.Substring(mark), @"\[alert\] .*Failed to load the audio file"));
        }
    }
}
