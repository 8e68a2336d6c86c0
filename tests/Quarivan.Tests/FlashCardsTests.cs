/*
 * UI tests that drive a simulated phone with text commands (tap, pick, back, wait, screen, answer)
 * and check the screen text and the log lines the stubs print: "[speech <locale>] text",
 * "[secondary] playing ...", "[store]", "[share]" and "[alert]". The recorder stub hears only
 * silence and stops on silence after 2 s, and the speech stub takes 60 ms per character. For that
 * reason most checks wait for a log line instead of sleeping for a fixed time. The tests cover the
 * deck list marks, the microphone panel, the round of asking, recording and replaying a card,
 * moving between cards and muting, the prompts at the end of a deck, a deck whose cards can't be
 * fetched, and download retries.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BridaVan.Quarivan.FlashCards.Device;
using BridaVan.Quarivan.FlashCards.Models;
using BridaVan.Quarivan.FlashCards.Repositories;
using BridaVan.Quarivan.Shared.Models;
using Microsoft.AspNetCore.Builder;
using PhoneHost;
using Xunit;

namespace Quarivan.Tests
{
    /// <summary>
    /// The flash cards of chapter 2 ("Aqua"): deck 1 has the cards water and wine, deck 2 bread,
    /// dinner and table; every card's audio lasts 2 s.
    /// </summary>
    public class FlashCardsTests
    {
        /// <summary>
        /// Glyphs searched for in a deck's row: Closed for a deck never opened, Opened for one
        /// opened before, and Bookmark for the deck opened last.
        /// </summary>
        private const string Bookmark = "\uF02E", Opened = "\uF518", Closed = "\uF5D9";

        /// <summary>Lets time pass until the log since mark holds the text (at most 6 s).</summary>
        private static string WaitFor(Host phone, int mark, string text)
        {
            // This polls at most 30 times with 0.2 s waits, 6 s in all. Only the log written after
            // mark is searched, so earlier matching text does not count.
            for (var i = 0; i < 30 && !phone.Log.Substring(mark).Contains(text); i++)
                phone.Execute("wait 0.2");
            return phone.Log.Substring(mark);
        }

        private static Host OpenDecks()
        {
            var phone = TestData.StartPhone();
            TestData.OpenChapters(phone);
            Screen.WaitFor(phone, "Aqua");
            // Row 1 of the chapters list is chapter 2, "Aqua", and its SpeakingButton leads to the
            // deck list. Waiting for the second deck's name means the list is filled.
            phone.Execute("tap ChaptersListView#1 SpeakingButton");
            Screen.WaitFor(phone, "\"Flashcards 02\"");
            return phone;
        }

        /// <summary>Picks a deck, accepts the microphone panel when it shows, lets the deck load.</summary>
        private static string OpenDeck(Host phone, int row)
        {
            // The mark is taken before the pick, so the returned text holds only what opening the
            // deck logged, such as the first card's speech.
            var mark = phone.Log.Length;
            phone.Execute($"pick DecksListView {row}");
            // The permission panel shows only while the microphone permission is not granted. Once
            // it has been accepted, later openings skip the tap.
            if (phone.Execute("screen").Contains("PermissionsGrid"))
                phone.Execute("tap Accept");
            Screen.WaitFor(phone, "RecordButton");
            return phone.Log.Substring(mark);
        }

        [Fact]
        public async Task DecksShowInOrderWithTheOpenedAndTheBookmarkedOneMarked()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenDecks();

            var screen = phone.Execute("screen");
            // The decks are listed in order, and both start with the never-opened mark.
            Assert.True(screen.IndexOf("\"Flashcards 01\"") < screen.IndexOf("\"Flashcards 02\""));
            Assert.Contains(Closed, Screen.Row(screen, 0));
            Assert.Contains(Closed, Screen.Row(screen, 1));

            // Each deck is opened once. The test then backs out to the chapters and comes back, so
            // the deck list is built again with the new marks.
            OpenDeck(phone, 0);
            phone.Execute("back");
            OpenDeck(phone, 1);
            phone.Execute("back");
            phone.Execute("back");
            phone.Execute("tap ChaptersListView#1 SpeakingButton");

            screen = Screen.WaitFor(phone, "\"Flashcards 02\"");
            Assert.Contains(Opened, Screen.Row(screen, 0));
            Assert.Contains(Bookmark, Screen.Row(screen, 1));
        }

        [Fact]
        public async Task OpeningADeckAsksForTheMicrophoneAndMovesTheBookmark()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenDecks();

            phone.Execute("pick DecksListView 1");
            Assert.Contains("PermissionsLabel", phone.Execute("screen"));
            // Denying closes the panel and leaves the user on the deck list without opening the
            // deck.
            phone.Execute("tap Deny");
            phone.Execute("wait 0.5");
            var screen = phone.Execute("screen");
            Assert.DoesNotContain("PermissionsLabel", screen);
            Assert.Contains("page DecksPage", screen);

            Assert.Contains("[page] FlashCardsPage \"Aqua\"", OpenDeck(phone, 1));
            phone.Execute("back");
            // The deck opened last now carries the bookmark.
            Assert.Contains(Bookmark, Screen.Row(phone.Execute("screen"), 1));
        }

        [Fact]
        public async Task ACardIsAskedRecordedPlayedReplayedAndTheNextOneComes()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenDecks();

            // Opening deck 0 says the first card's native word in the default en-US voice. Tapping
            // the word says "aqua" in the it-IT voice.
            Assert.Contains("[speech en-US] water", OpenDeck(phone, 0));
            Assert.Contains("NativeLabel \"water\"", phone.Execute("screen"));
            Assert.Contains("[speech it-IT] aqua", phone.Execute("tap water"));

            var mark = phone.Log.Length;
            // The recorder stub writes a silent WAV about 0.3 s long, and once it stops the pause
            // control appears.
            phone.Execute("tap RecordButton");
            Assert.Contains("RecordStopButton", phone.Execute("screen"));
            phone.Execute("wait 0.3");
            phone.Execute("tap RecordStopButton");
            Assert.Contains("PauseButton", Screen.WaitFor(phone, "PauseButton"));
            var log = WaitFor(phone, mark, "[speech en-US] wine");
            // The "recording-" prefix matches the stub's temporary file name. The replay must come
            // before the next card, "wine", is spoken.
            var replay = log.IndexOf("[secondary] playing recording-");
            Assert.True(replay > 0 && replay < log.IndexOf("[speech en-US] wine"));
            Assert.Contains("NativeLabel \"wine\"", phone.Execute("screen"));

            // Leaving while recording leaves nothing running: no capture is played afterwards.
            phone.Execute("tap RecordButton");
            phone.Execute("tap BackButton");
            // Waiting 2.5 s is longer than the stub's 2 s silence timeout, so a recording left
            // running would have been replayed by then.
            Assert.DoesNotContain("[secondary]", phone.Execute("wait 2.5"));
            Assert.Contains("page DecksPage", phone.Execute("screen"));
        }

        [Fact]
        public async Task RecordingAgainDuringTheReplayKeepsTheCardUntilTheNewRoundEnds()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenDecks();
            OpenDeck(phone, 0);

            var mark = phone.Log.Length;
            phone.Execute("tap RecordButton");
            // Without a stop tap, the recording ends on silence after 2 s and is then replayed.
            Assert.Contains("[secondary] playing recording-", WaitFor(phone, mark, "[secondary] playing recording-"));

            // The new recording stops on silence after 2 s, then the card's audio and its replay come.
            mark = phone.Log.Length;
            phone.Execute("tap RecordButton");
            var log = WaitFor(phone, mark, "[secondary] playing recording-");
            // While the new round runs, the card stays on "water". "wine" comes only after the new
            // replay.
            Assert.DoesNotContain("[speech en-US] wine", log);
            Assert.Contains("NativeLabel \"water\"", phone.Execute("screen"));
            Assert.Contains("[speech en-US] wine", WaitFor(phone, mark, "[speech en-US] wine"));
        }

        [Fact]
        public async Task PreviousAndNextMoveBetweenCardsAndMuteIsKept()
        {
            await using var server = await TestData.StartServer();
            using (var phone = OpenDecks())
            {
                OpenDeck(phone, 1);
                // Deck 1 has three cards: the first has no Previous button and the last one,
                // "table", has no Next button.
                Assert.DoesNotContain("PreviousButton", phone.Execute("screen"));
                Assert.Contains("[speech en-US] dinner", phone.Execute("tap NextButton"));
                phone.Execute("tap NextButton");
                var screen = phone.Execute("screen");
                Assert.Contains("NativeLabel \"table\"", screen);
                Assert.DoesNotContain("NextButton", screen);
                phone.Execute("tap PreviousButton");
                Assert.Contains("NativeLabel \"dinner\"", phone.Execute("screen"));

                phone.Execute("tap MuteButton");
                // Once muted, moving to the next card says nothing.
                Assert.DoesNotContain("[speech", phone.Execute("tap NextButton"));
            }

            // A second phone opens the deck silent and shows UnMuteButton, so the mute setting
            // outlived the first phone.
            using (var phone = OpenDecks())
            {
                Assert.DoesNotContain("[speech", OpenDeck(phone, 1));
                Assert.Contains("UnMuteButton", phone.Execute("screen"));
            }
        }

        [Fact]
        public async Task TheEndOfTheDeckAsksForAReviewThenToShare()
        {
            await using var server = await TestData.StartServer();
            using var phone = OpenDecks();

            OpenDeck(phone, 0);
            // Deck 0 has two cards. Next moves to the last one, and playing it ends the deck.
            phone.Execute("tap NextButton");
            phone.Execute("tap PlayButton");
            Screen.WaitFor(phone, "ReviewLabel");
            // The first finished deck asks for a review, and the store stub prints the request.
            Assert.Contains("[store] review requested", phone.Execute("tap YesReviewButton"));
            phone.Execute("back");

            OpenDeck(phone, 0);
            phone.Execute("tap NextButton");
            phone.Execute("tap PlayButton");
            // The second finished deck asks the user to share instead, which the share stub
            // prints.
            Screen.WaitFor(phone, "ShareLabel");
            Assert.Contains("[share]", phone.Execute("tap YesShareButton"));
        }

        [Fact]
        public async Task ADeckWhoseCardsCantBeFetchedAlertsAndGoesBack()
        {
            // The server is not disposed at scope end because the test stops it partway through.
            // The one-second wait lets the chapter download begin first.
            var server = await TestData.StartServer();
            using var phone = OpenDecks();
            phone.Execute("wait 1");
            await server.DisposeAsync();
            // The chapter's download that the Speak tile started is dropped: nothing is stored.
            new FlashCardRepository().Delete(new Chapter { Id = TestData.Chapter2 });

            var mark = phone.Log.Length;
            phone.Execute("pick DecksListView 0");
            phone.Execute("tap Accept");
            // With no server and nothing stored, loading the deck fails with an alert. Dismissing
            // it returns to the deck list.
            Assert.Contains("[alert]", WaitFor(phone, mark, "[alert]"));
            phone.Execute("answer Okay");
            Assert.Contains("page DecksPage", Screen.WaitFor(phone, "page DecksPage"));
        }

        [Fact]
        public async Task EachCardHasThreeDownloadAttemptsAfterOneThatFailed()
        {
            TestData.NewFolder();
            // Port 0 picks a free port, the middleware counts every request, and QUARIVAN_SERVER
            // points the app at this server.
            await using var app = ContentServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            var asked = 0;
            app.Use((context, next) => { asked++; return next(context); });
            await app.StartAsync();
            Environment.SetEnvironmentVariable("QUARIVAN_SERVER", app.Urls.First());

            // Neither card's audio is on the server.
            var storage = new DeviceStorage();
            var chapter = new FlashCardChapter { Id = TestData.Chapter2 };
            var deck = new Deck { Container = "missing" };
            await storage.DownloadAudio(chapter, deck, new FlashCard { File = "one.wav" });
            await storage.DownloadAudio(chapter, deck, new FlashCard { File = "two.wav" });

            // 6 is 2 cards times 3 requests each. The second card still gets all three attempts
            // after the first card failed.
            Assert.Equal(6, asked);
        }
    }
}
