/*
 * Coordinates flash-card study for one deck: syncing a chapter's data and audio from the server
 * into local storage, loading a deck's cards and words, stepping through cards, and driving
 * speech, card playback and answer recording. The four-argument constructor hands this instance to
 * the device player and recorder, so their callbacks (OnRecordingCaptured,
 * OnFinishedPlayingFlashCard, OnFinishedPlayingAudioFile, MediaItemFailed) continue the flow and
 * report to the client. OnLoad must finish before card navigation, because NextFlashCard,
 * PreviousFlashCard, IsFirstCard, IsLastCard and GetWords read the lists it fills. FlashCard holds
 * the current card, and Play, Record, AskStudent and the callbacks act on it. Mute state and the
 * rate-app time are kept in user settings that the repository saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BridaVan.Quarivan.FlashCards.Device;
using BridaVan.Quarivan.FlashCards.Enums;
using BridaVan.Quarivan.FlashCards.Models;
using BridaVan.Quarivan.FlashCards.Repositories;
using BridaVan.Quarivan.FlashCards.Servers;
using BridaVan.Quarivan.Shared.Device;
using BridaVan.Quarivan.Shared.Models;

namespace BridaVan.Quarivan.FlashCards
{
    /// <summary>
    /// Implements the recorder, player and simple audio player client interfaces so those devices
    /// can call back into this service when recording or playback ends.
    /// </summary>
    public class FlashCardService : IDeviceRecorderClient, IDevicePlayerClient, ISimpleAudioPlayerClient
    {
        private readonly Course _course;
        private readonly Chapter _chapter;
        private readonly Deck _deck;
        /// <summary>
        /// The card the user is on; null until the first NextFlashCard call, which sets it to the
        /// first loaded card.
        /// </summary>
        public FlashCard FlashCard { get; private set; }
        private readonly FlashCardRepository _flashCardRepository;
        private readonly FlashCardServer _flashCardServer;
        private readonly DeviceStorage _deviceStorage;
        private readonly DeviceSpeech _textToSpeech;
        private readonly DevicePlayer _devicePlayer;
        private readonly DeviceRecorder _deviceRecorder;
        private readonly UserSettings _userSettings;
        private readonly IFlashCardServiceClient _client;
        /// <summary>
        /// Cards of the loaded deck, sorted by Index in OnLoad; a card's list position is its
        /// navigation order.
        /// </summary>
        private List<FlashCard> _flashCards;
        /// <summary>
        /// Every word of the loaded deck; GetWords narrows it to the current card.
        /// </summary>
        private List<Word> _words;

        /// <summary>
        /// Sets up only the repository, server and storage, which is all that Download, Delete,
        /// OnOpened and GetDecks use; the device fields and settings stay null.
        /// </summary>
        public FlashCardService()
        {
            _flashCardRepository = new FlashCardRepository();
            _flashCardServer = new FlashCardServer();
            _deviceStorage = new DeviceStorage();
        }

        /// <summary>
        /// Chains to the parameterless constructor for the data objects, then creates the speech,
        /// player and recorder and passes itself to the player and recorder as their callback
        /// target.
        /// </summary>
        public FlashCardService(IFlashCardServiceClient client, Course course, Chapter chapter, Deck deck) : this()
        {
            _course = course;
            _chapter = chapter;
            _client = client;
            _deck = deck;
            _textToSpeech = new DeviceSpeech();
            _devicePlayer = new DevicePlayer(this, deck);
            _deviceRecorder = new DeviceRecorder(this, this);
            _userSettings = _flashCardRepository.GetUserSettings();
            // With no stored settings, a default instance is used so later reads and saves of
            // _userSettings have an object to work on.
            if (_userSettings == null)
            {
                _userSettings = new UserSettings();
            }
        }

        /// <summary>
        /// Sends the locally stored chapter version to the server. If the server returns the same
        /// version, the stored data is kept and only audio files still missing are fetched;
        /// otherwise decks, cards and words are saved and files downloaded in parallel. The new
        /// chapter version is saved only after every data save succeeds, so a failed save leaves
        /// the old version and the next call fetches again. A file failure is thrown after the
        /// version is saved; a later call then takes the same-version path, which downloads only
        /// files not yet on the device.
        /// </summary>
        public async Task Download(Chapter chapter)
        {
            FlashCardChapter flashCardChapter = _flashCardRepository.GetFlashCardChapter(chapter.Id);
            if (flashCardChapter == null)
            {
                // A chapter never downloaded is sent as version 0; for example, if the server
                // answers with version 3, the versions differ and the full save path runs.
                flashCardChapter = new FlashCardChapter
                                   {
                                       Id = chapter.Id,
                                       Version = 0
                                   };
            }

            var response = await _flashCardServer.GetChapter(flashCardChapter);

            if (response.FlashCardChapter.Version == flashCardChapter.Version)
            {
                // Files are checked against the cards already in the repository, since nothing new
                // is saved on this path.
                var flashCards = _flashCardRepository.GetFlashCards(chapter.Id);
                await DownloadFiles(response.FlashCardChapter, response.Decks, flashCards);
                return;
            }

            //overwrite and assign a new version
            flashCardChapter = response.FlashCardChapter;
            // Each task stores its error instead of throwing, so all four tasks run to the end
            // before anything is rethrown and a data error is rethrown ahead of a file error.
            Exception dataException = null;
            Exception filesException = null;
            var deckTask = Task.Run(() =>
                                    {
                                        try
                                        {
                                            _flashCardRepository.Save(chapter.Id, response.Decks);
                                        }
                                        catch (Exception exception)
                                        {
                                            dataException = exception;
                                        }
                                    });
            var flashCardTask = Task.Run(() =>
                                         {
                                             try
                                             {
                                                 _flashCardRepository.Save(chapter.Id, response.FlashCards);
                                             }
                                             catch (Exception exception)
                                             {
                                                 dataException = exception;
                                             }
                                         });
            var wordTask = Task.Run(() =>
                                    {
                                        try
                                        {
                                            _flashCardRepository.Save(chapter.Id, response.Words);
                                        }
                                        catch (Exception exception)
                                        {
                                            dataException = exception;
                                        }
                                    });
            var filesTask = Task.Run(async () =>
                                     {
                                         try
                                         {
                                             // Uses the cards from the response rather than the
                                             // repository, because the saves run at the same time
                                             // and may not have finished.
                                             await DownloadFiles(flashCardChapter, response.Decks, response.FlashCards);
                                         }
                                         catch (Exception exception)
                                         {
                                             filesException = exception;
                                         }
                                     });
            await Task.WhenAll(deckTask, flashCardTask, wordTask, filesTask);
            if (dataException != null)
            {
                throw dataException;
            }

            // Reached only when no data save failed, so the stored version never moves ahead of
            // the stored data.
            _flashCardRepository.Save(response.FlashCardChapter);
            if (filesException != null)
            {
                throw filesException;
            }
        }

        internal void Delete(Chapter chapter)
        {
            _flashCardRepository.Delete(chapter);
        }

        /// <summary>
        /// Goes deck by deck and card by card, where a card belongs to a deck by DeckId, and
        /// downloads one audio file at a time, skipping files storage already reports as present.
        /// Cards whose DeckId matches no deck in the list are never downloaded.
        /// </summary>
        private async Task DownloadFiles(FlashCardChapter flashCardChapter, List<Deck> decks, List<FlashCard> flashCards)
        {
            foreach (var deck in decks)
            {
                foreach (var flashCard in flashCards.Where(x => x.DeckId == deck.Id))
                {
                    if (!_deviceStorage.FileExists(flashCardChapter, deck, flashCard))
                    {
                        await _deviceStorage.DownloadAudio(flashCardChapter, deck, flashCard);
                    }
                }
            }
        }

        public void OnOpened(Course course, Chapter chapter, Deck deck)
        {
            _flashCardRepository.Opened(course, chapter, deck);
        }

        /// <summary>
        /// Reads the local decks, the course bookmark and the opened decks in parallel and falls
        /// back to the server's deck list when no local decks are found. Opened decks are marked
        /// first and the bookmark second, so a deck that is both opened and bookmarked ends as
        /// Bookmarked. If the local deck read throws, decks stays empty, so the server is asked,
        /// and the stored error is still rethrown before statuses are set.
        /// </summary>
        public async Task<List<Deck>> GetDecks(Course course, Chapter chapter)
        {
            Exception exception = null;
            List<Deck> decks = new List<Deck>();
            List<OpenedDeck> openedDecks = new List<OpenedDeck>();
            BookMark bookMark = null;

            var decksTask = Task.Run(() =>
                                     {
                                         try
                                         {
                                             decks = _flashCardRepository.GetDecks(chapter);
                                         }
                                         catch (Exception exc)
                                         {
                                             exception = exc;
                                         }
                                     });
            var bookMarkTask = Task.Run(() =>
                                        {
                                            try
                                            {
                                                bookMark = _flashCardRepository.GetBookMark(course);
                                            }
                                            catch (Exception exc)
                                            {
                                                exception = exc;
                                            }
                                        });
            var openedDecksTask = Task.Run(() =>
                                           {
                                               try
                                               {
                                                   openedDecks = _flashCardRepository.GetOpenedDecks(chapter);
                                               }
                                               catch (Exception exc)
                                               {
                                                   exception = exc;
                                               }
                                           });
            // Only the local deck read is awaited here, so the server request can overlap with the
            // bookmark and opened-deck reads still running.
            await Task.WhenAll(decksTask);

            if (!decks.Any())
            {
                decks = await _flashCardServer.GetDecks(chapter);
            }

            await Task.WhenAll(bookMarkTask, openedDecksTask);

            if (exception != null)
            {
                throw exception;
            }

            foreach (var openedDeck in openedDecks)
            {
                // Opened records whose ID matches no deck are ignored.
                var deck = decks.FirstOrDefault(x => x.Id == openedDeck.ID);
                if (deck != null)
                {
                    deck.Status = DeckStatus.Opened;
                }
            }

            if (bookMark != null)
            {
                var deck = decks.FirstOrDefault(x => x.Id == bookMark.DeckId);
                if (deck != null)
                {
                    deck.Status = DeckStatus.Bookmarked;
                }
            }

            return decks;
        }

        public bool IsMute()
        {
            return _userSettings.IsFlashCardsMute;
        }

        /// <summary>
        /// Reads the chapter's download record, the deck's cards and its words in parallel. The
        /// server's copy of the deck replaces both lists when a read failed, no record exists, the
        /// record's FlashCards flag is false, or either list is empty. A stored read error is
        /// rethrown after the fallback, even when the server returned data.
        /// </summary>
        public async Task OnLoad(Deck deck)
        {
            Exception exception = null;
            DownloadRecord downloadRecord = null;
            var downloadRecordTask = Task.Run(() =>
                                         {
                                             try
                                             {
                                                 downloadRecord = _flashCardRepository.GetDownloadRecord(deck.ChapterId);
                                             }
                                             catch (Exception exc)
                                             {
                                                 exception = exc;
                                             }
                                         });
            var flashCardsTask = Task.Run(() =>
            {
                try
                {
                    _flashCards = _flashCardRepository.GetFlashCards(deck);
                }
                catch (Exception exc)
                {
                    exception = exc;
                }
            });
            var wordsTask = Task.Run(() =>
            {
                try
                {
                    _words = _flashCardRepository.GetWords(deck);
                }
                catch (Exception exc)
                {
                    exception = exc;
                }
            });
            await Task.WhenAll(flashCardsTask, wordsTask, downloadRecordTask);

            if (exception != null || downloadRecord == null || downloadRecord.FlashCards == false ||
                _flashCards.Any() == false || _words.Any() == false)
            {
                var getDeckResponse = await _flashCardServer.GetDeck(deck);
                _flashCards = getDeckResponse.FlashCards;
                _words = getDeckResponse.Words;
            }

            // Sorting by Index makes list position the card order that NextFlashCard and
            // PreviousFlashCard step through.
            _flashCards = _flashCards.OrderBy(x => x.Index).ToList();

            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Saves the setting and also cuts off any speech in progress; UnMute only saves the
        /// setting and restarts nothing.
        /// </summary>
        public void Mute()
        {
            _userSettings.IsFlashCardsMute = true;
            _flashCardRepository.Save(_userSettings);
            _textToSpeech.Cancel();
        }

        public void UnMute()
        {
            _userSettings.IsFlashCardsMute = false;
            _flashCardRepository.Save(_userSettings);
        }

        /// <summary>
        /// Returns at once while muted, so asking the question is the only speech this method
        /// controls.
        /// </summary>
        public async Task AskStudent()
        {
            if (_userSettings.IsFlashCardsMute)
            {
                return;
            }
            await _textToSpeech.Ask(_course, FlashCard);
        }

        /// <summary>
        /// Unlike AskStudent, this speaks even while muted.
        /// </summary>
        public async Task<bool> Pronounce(Word word)
        {
            return await _textToSpeech.Speak(_course, word.Target);
        }

        public void Pause()
        {
            _devicePlayer?.Pause();
        }

        public void RecordStop()
        {
            if (_deviceRecorder.IsRecording)
            {
                _deviceRecorder.Stop();
            }
        }

        /// <summary>
        /// Cancels speech, aborts a recording already running and stops any replay before a new
        /// recording of the current card begins.
        /// </summary>
        public void Record()
        {
            _textToSpeech.Cancel();
            if (_deviceRecorder.IsRecording)
            {
                _deviceRecorder.Abort();
            }
            _deviceRecorder.StopReplay();
            _deviceRecorder.Record(FlashCard);
        }

        /// <summary>
        /// Clears speech, recording and replay the same way as Record, and pauses card audio
        /// already playing before playing the current card from the start of the player's Play
        /// call.
        /// </summary>
        public void Play()
        {
            _textToSpeech.Cancel();
            if (_deviceRecorder.IsRecording)
            {
                _deviceRecorder.Abort();
            }
            _deviceRecorder.StopReplay();
            if (_devicePlayer.IsPlaying)
            {
                _devicePlayer.Pause();
            }

            _devicePlayer.Play(FlashCard);
        }

        /// <summary>
        /// Returns false when there is no current card or it is the first one. When the current
        /// card object is no longer in the list, for example after OnLoad reloaded it, it is
        /// matched again by Id and, failing that, by position Index - 1, so Index 4 maps to
        /// _flashCards[3]. Player, recorder and speech are stopped only when the move happens.
        /// </summary>
        public bool PreviousFlashCard()
        {
            if (FlashCard == null)
            {
                return false;
            }
            if (!_flashCards.Contains(FlashCard))
            {
                var card = _flashCards.FirstOrDefault(x => x.Id == FlashCard.Id);
                if (card == null)
                {
                    card = _flashCards[FlashCard.Index - 1];
                }
                FlashCard = card;
            }
            var index = _flashCards.IndexOf(FlashCard);
            if (index == 0)
            {
                return false;
            }

            _devicePlayer.Pause();
            _deviceRecorder.Abort();
            _textToSpeech?.Cancel();
            FlashCard = _flashCards[index - 1];
            return true;
        }

        /// <summary>
        /// With no current card, media is stopped and the first card is chosen. Otherwise the
        /// current card is matched again the same way as in PreviousFlashCard, false is returned at
        /// the last card, and the next card is chosen without pausing the player, aborting the
        /// recorder or cancelling speech.
        /// </summary>
        public bool NextFlashCard()
        {
            if (FlashCard == null)
            {
                _devicePlayer.Pause();
                _deviceRecorder.Abort();
                _textToSpeech?.Cancel();
                FlashCard = _flashCards[0];
                return true;
            }
            if (!_flashCards.Contains(FlashCard))
            {
                var card = _flashCards.FirstOrDefault(x => x.Id == FlashCard.Id);
                if (card == null)
                {
                    card = _flashCards[FlashCard.Index - 1];
                }
                FlashCard = card;
            }
            if (FlashCard == _flashCards[_flashCards.Count - 1])
            {
                return false;
            }
            var index = _flashCards.IndexOf(FlashCard);
            FlashCard = _flashCards[index + 1];
            return true;
        }

        /// <summary>
        /// The default DateTime value means the user has not agreed yet; OnAgreedToRateApp replaces
        /// it with the current time.
        /// </summary>
        public bool DidAgreeToRateApp()
        {
            if (_userSettings.RatedAppDateTime == default(DateTime))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// IndexOf gives -1 when FlashCard is null or not in the list, so this is then false.
        /// </summary>
        public bool IsFirstCard()
        {
            return _flashCards.IndexOf(FlashCard) == 0;
        }

        /// <summary>
        /// With an empty list, Count - 1 is -1 and matches IndexOf's -1, so this returns true.
        /// </summary>
        public bool IsLastCard()
        {
            return _flashCards.IndexOf(FlashCard) == _flashCards.Count - 1;
        }

        /// <summary>
        /// The query is deferred, so it filters by whichever card is current when it is enumerated,
        /// not when it is returned.
        /// </summary>
        public IEnumerable<Word> GetWords()
        {
            return _words.Where(x => x.FlashCardId == FlashCard.Id).OrderBy(x => x.Index);
        }

        public void OnAgreedToRateApp()
        {
            _userSettings.RatedAppDateTime = DateTime.Now;
            _flashCardRepository.Save(_userSettings);
        }

        /// <summary>
        /// When the recorder has captured an answer, the card's own audio is played next; its end
        /// arrives in OnFinishedPlayingFlashCard.
        /// </summary>
        public void OnRecordingCaptured()
        {
            _client?.OnWillPlayAnswer();
            _textToSpeech.Cancel();
            _devicePlayer.Play(FlashCard);
        }

        /// <summary>
        /// After the card audio ends, the student's recording is replayed if one exists for this
        /// card; otherwise the card is reported complete.
        /// </summary>
        public void OnFinishedPlayingFlashCard()
        {
            if (_deviceRecorder.RecordingExists(FlashCard))
            {
                _client?.OnWillReplayStudentsAnswer();
                _textToSpeech.Cancel();
                _deviceRecorder.Play();
            }
            else
            {
                _client?.OnDidFlashCardCompleted();
            }
        }

        /// <summary>
        /// Reports completion when the simple audio player finishes.
        /// </summary>
        public void OnFinishedPlayingAudioFile()
        {
            _client?.OnDidFlashCardCompleted();
        }

        public void MediaItemFailed()
        {
            _client?.MediaItemFailed();
        }

        /// <summary>
        /// Stops the recorder, player and speech when the session ends; null checks let this run on
        /// an instance made with the parameterless constructor.
        /// </summary>
        public void OnEnd()
        {
            _deviceRecorder?.Abort();
            _devicePlayer?.OnEnd();
            _textToSpeech?.Cancel();
        }
    }
}
