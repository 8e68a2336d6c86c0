/*
 * Checks the listening exercise of chapter 1 through the phone host. The exercise has five
 * sentences, each played from the chapter audio and answered by tapping one of several
 * translations. Answers holds the right translation of each sentence, in the order the sentences
 * are asked. The three icon strings are how the dump prints a card's status, so counting them
 * gives how many sentences are not done, passed or failed. OpenListening taps the first chapter's
 * Listen tile and waits for either the five-sentence score or an alert, which lets the failure
 * tests reuse it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MediaManager;
using PhoneHost;
using Xunit;

namespace Quarivan.Tests
{
    /// <summary>
    /// The listening exercise of chapter 1 "Villa" (5 sentences), through the phone host.
    /// </summary>
    public class ListeningTests
    {
        static readonly string[] Answers = { "Hello, Marcus!", "Where is the house?", "The house is on the hill.", "Do you have water?", "Thank you." };
        /// <summary>
        /// Status glyphs exactly as the dump prints them; the tests only count them.
        /// </summary>
        const string NotDone = "FontAwesome \"\uF111\"", Passed = "FontAwesome \"\uF058\"", Failed = "FontAwesome \"\uF057\"";

        static string OpenListening(Host phone)
        {
            phone.Execute("tap ChaptersListView#0 ListeningButton");
            // Returns as soon as "Total 5" or a line starting with "alert " appears, so a failed
            // load also ends the wait.
            return Screen.WaitFor(phone, s => s.Contains("Total 5") || s.Contains("\nalert "));
        }

        /// <summary>
        /// Regex.Escape turns the text into a literal pattern, so quotes and the dots in file names
        /// only match themselves.
        /// </summary>
        static int Count(string screen, string text) => Regex.Matches(screen, Regex.Escape(text)).Count;

        [Fact]
        public async Task OpeningTheExerciseShowsACardForEachSentence()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);

            var screen = OpenListening(phone);

            Assert.Contains("ListeningPage \"Villa\"", screen);
            Assert.Contains("ScoreLabel \"Correct 0   Wrong 0   Total 5\"", screen);
            // Three sentences by one speaker plus two by the other make up the five cards.
            Assert.Equal(3, Count(screen, "Label \"Julia\""));
            Assert.Equal(2, Count(screen, "Label \"Marcus\""));
            // The trailing newline makes each image source count only where it ends a dumped line.
            Assert.Equal(3, Count(screen, "Images.julia.png\n"));
            Assert.Equal(5, Count(screen, NotDone));
        }

        [Fact]
        public async Task ARightAndAWrongChoiceChangeTheScoreAndPlayTheSounds()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            OpenListening(phone);

            phone.Execute("pick SentencesListView 0");
            // Picking a card starts its sentence audio.
            phone.Execute("wait 1");
            Assert.True(CrossMediaManager.Current.IsPlaying());
            var screen = phone.Execute("screen");
            Assert.Contains("TranslateLabel \"Translate Julia into English\"", screen);
            // Four choices are offered in a chapter of five sentences; the three-sentence test
            // expects three.
            Assert.Equal(4, Regex.Matches(screen, "AnswerLabel\\d \"").Count);
            // The sentence ends at 3.5 s of the audio, where the page has it paused.
            for (var i = 0; i < 40 && CrossMediaManager.Current.IsPlaying(); i++)
            {
                phone.Execute("wait 0.1");
            }
            Assert.False(CrossMediaManager.Current.IsPlaying());
            // Up to 40 waits of 0.1 s give the sentence 4 s to reach its end. The position must
            // then sit between 3 and 4 s, around the 3.5 s pause point.
            Assert.InRange(CrossMediaManager.Current.Position.TotalSeconds, 3, 4);

            Assert.Contains("[sound] right", phone.Execute("tap " + Answers[0]));
            // The next sentence (Marcus) is asked at once; a choice other than its answer is wrong.
            screen = phone.Execute("screen");
            Assert.Contains("Translate Marcus into English", screen);
            // Reads every choice text from the dump and takes the first one that is not the second
            // sentence's answer, so the tap is wrong in whatever order the choices are shown.
            var wrong = Regex.Matches(screen, "AnswerLabel\\d \"([^\"]*)\"").Select(m => m.Groups[1].Value).First(a => a != Answers[1]);
            Assert.Contains("[sound] wrong", phone.Execute("tap " + wrong));

            screen = phone.Execute("screen");
            // One right and one wrong answer give one passed card and one failed card.
            Assert.Contains("ScoreLabel \"Correct 1   Wrong 1   Total 5\"", screen);
            Assert.Equal(1, Count(screen, Passed));
            Assert.Equal(1, Count(screen, Failed));
        }

        [Fact]
        public async Task ResultsSurviveReopeningAndStartOverClearsThem()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            OpenListening(phone);

            phone.Execute("pick SentencesListView 0");
            // Each right tap moves on to the next sentence, so tapping the answers in order passes
            // all five.
            foreach (var answer in Answers)
            {
                phone.Execute("tap " + answer);
            }
            phone.Execute("wait 0.5");
            var screen = phone.Execute("screen");
            Assert.Contains("ScoreLabel \"Correct 5   Wrong 0   Total 5\"", screen);
            Assert.Contains("FinishedLabel", screen);
            Assert.Contains("ReviewLabel \"Leave us a review\"", screen);
            // A finished exercise shows the review prompt, and its Yes button is expected to log a
            // store review request.
            Assert.Contains("[store] review requested", phone.Execute("tap YesReviewButton"));

            phone.Execute("back");
            // Leaving the exercise stops the sentence audio.
            Assert.False(CrossMediaManager.Current.IsPlaying());
            screen = OpenListening(phone);
            Assert.Contains("ScoreLabel \"Correct 5   Wrong 0   Total 5\"", screen);
            Assert.Equal(5, Count(screen, Passed));
            // The results are kept, but after the agreement the review prompt is not shown again.
            Assert.DoesNotContain("ReviewLabel", screen);

            phone.Execute("tap StartOverButton");
            // The results cleared by Start Over are checked on a new page after going back, so
            // they are read from storage again.
            phone.Execute("back");
            screen = OpenListening(phone);
            Assert.Contains("ScoreLabel \"Correct 0   Wrong 0   Total 5\"", screen);
            Assert.Equal(5, Count(screen, NotDone));
            Assert.DoesNotContain("FinishedLabel", screen);
        }

        [Fact]
        public async Task TheExerciseOpensAfterItsChapterWasDeleted()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            // The first Download tap stores the chapter. Once the activity indicator stops, the
            // second tap asks to delete it, and Yes confirms.
            phone.Execute("tap ChaptersListView#0 DownloadButton");
            Screen.WaitFor(phone, s => !s.Contains("ActivityIndicator running"));
            phone.Execute("tap ChaptersListView#0 DownloadButton");
            phone.Execute("answer Yes");

            var screen = OpenListening(phone);

            // Its sentences are still stored but its chapter row is gone; no error alert.
            Assert.DoesNotContain("\nalert ", screen);
            Assert.Equal(5, Count(screen, NotDone));
        }

        [Fact]
        public async Task AChapterOfThreeSentencesOffersThreeChoices()
        {
            await using var server = await TestData.StartServer();
            // Removing the fourth and fifth answers leaves three sentences.
            server.Store.Data.Sentences.RemoveAll(x => x.Answer == Answers[3] || x.Answer == Answers[4]);
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            phone.Execute("tap ChaptersListView#0 ListeningButton");
            Screen.WaitFor(phone, s => s.Contains("Total 3") || s.Contains("\nalert "));

            // Runs the pick on another thread with a 10 s bound, so a pick that never returns
            // fails the test instead of hanging it.
            var pick = Task.Run(() => phone.Execute("pick SentencesListView 0"));
            Assert.True(pick.Wait(10000));
            Assert.DoesNotContain("[crash]", pick.Result);
            var screen = phone.Execute("screen");
            Assert.Equal(3, Regex.Matches(screen, "AnswerLabel\\d \"").Count);
            Assert.Contains("[sound] right", phone.Execute("tap " + Answers[0]));
        }

        [Fact]
        public async Task AFailedLoadShowsTheErrorAndGoesBack()
        {
            // Not under await using, because the server is shut down by hand once the chapters
            // list is shown, which makes the exercise load fail.
            var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            await server.DisposeAsync();

            var screen = OpenListening(phone);
            Assert.Contains("alert \"Quarivan\" \"The application has encountered an unknown error.", screen);

            phone.Execute("answer Okay");
            Assert.Contains("page ChaptersPage", phone.Execute("screen"));
        }
    }
}
