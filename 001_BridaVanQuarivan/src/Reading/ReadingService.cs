/*
 * Coordinates one chapter's reading screen. It loads the chapter's words, pictures and word
 * overrides from local storage, refreshes them from the server when the stored version differs,
 * downloads the audio and images, and drives playback. A DeviceStoryPlayer plays the chapter audio
 * and a DevicePhrasePlayer plays single-word spans for Pronounce. Get or Download must set
 * _readingChapter first; until then Play, StartShadowing and GetNarration return early or return
 * null. Shadowing runs on a timer that alternates between playing one word and pausing, and
 * GetNarration reports which span the view should highlight.
 */
using BridaVan.Quarivan.Reading.Device;
using BridaVan.Quarivan.Reading.Models;
using BridaVan.Quarivan.Reading.Repositories;
using BridaVan.Quarivan.Reading.Servers;
using BridaVan.Quarivan.Shared;
using BridaVan.Quarivan.Shared.Device;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Shared.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace BridaVan.Quarivan.Reading
{
    public class ReadingService
    {
        /// <summary>
        /// Chapter whose Id keys the repository lookups and the server request.
        /// </summary>
        private readonly Chapter _chapter;
        private readonly DeviceStorage _deviceStorage;
        private readonly ReadingRepository _repository;
        private readonly ISharedRepository _sharedRepository;
        private readonly ReadingServer _server;
        /// <summary>
        /// Optional callback target that stays null with the two-argument constructor;
        /// DownloadFiles notifies it and the story player receives it.
        /// </summary>
        private readonly IReadingServiceClient _client;
        private readonly IDeviceTextToSpeech _textToSpeech;

        /// <summary>
        /// Created on first use by Play, StartShadowing or PlayStoryFrom and then reused; only
        /// Dispose releases it.
        /// </summary>
        private DeviceStoryPlayer _storyPlayer;
        private DevicePhrasePlayer _phrasePlayer;
        /// <summary>
        /// Chapter record, carrying the version, set by Get or Download; null means nothing is
        /// loaded and playback calls return early.
        /// </summary>
        private ReadingChapter _readingChapter;
        /// <summary>
        /// Override spans that replace word timings for shadowing and pronunciation, matched to a
        /// word by equal StartsAt or equal EndsAt.
        /// </summary>
        private List<WordOverride> _wordOverrides;
        private System.Timers.Timer _shadowTimer;
        /// <summary>
        /// Set by StartShadowing and cleared by StopShadowing, Dispose or the timer when a run
        /// ends; while true, SetSpeed and PlayStoryFrom are ignored.
        /// </summary>
        private bool _isShadowing;
        /// <summary>
        /// Word the shadowing timer is on, taken from the override-adjusted list; null until the
        /// first tick chooses one.
        /// </summary>
        private Word _shadowingWord;
        /// <summary>
        /// Span last sent to the phrase player; GetNarration highlights it while the story is not
        /// playing, and Play and StartShadowing clear it.
        /// </summary>
        private Word _wordToPronounce;

        public Course Course { get; }

        /// <summary>
        /// Builds its own storage, repositories, server and speech objects; no chapter data is
        /// loaded here.
        /// </summary>
        public ReadingService(Course course, Chapter chapter)
        {
            _chapter = chapter;
            Course = course;
            _deviceStorage = new DeviceStorage();
            _repository = new ReadingRepository();
            _sharedRepository = new SharedRepository();
            _server = new ReadingServer();
            _textToSpeech = new DeviceTextToSpeech();
        }

        /// <summary>
        /// Same as the two-argument constructor, plus a client that receives download and playback
        /// callbacks.
        /// </summary>
        public ReadingService(Course course, Chapter chapter, IReadingServiceClient client) : this(course, chapter)
        {
            _client = client;
        }

        /// <summary>
        /// Picks the span to highlight in priority order: the shadowed word while shadowing, then
        /// the pronounced word while the story is paused, then the word under the playback
        /// position.
        /// </summary>
        public Narration GetNarration(List<Word> words)
        {
            if (_readingChapter == null)
            {
                return null;
            }
            var narration = new Narration();
            // Without a story player only a pronounced word can be highlighted, and the buffering
            // and playing flags keep their defaults.
            if (_storyPlayer == null)
            {
                if (_wordToPronounce != null)
                {
                    narration.StartsAt = _wordToPronounce.StartsAt;
                    narration.EndsAt = _wordToPronounce.EndsAt;
                    return narration;
                }
                return null;
            }
            narration.IsBuffering = _storyPlayer.IsBuffering;
            narration.IsPlaying = _storyPlayer.IsPlaying;
            narration.IsShadowing = _isShadowing;
            if (_isShadowing && _shadowingWord != null)
            {
                narration.StartsAt = _shadowingWord.StartsAt;
                narration.EndsAt = _shadowingWord.EndsAt;
            }
            else if (_wordToPronounce != null && _storyPlayer.IsPlaying == false)
            {
                narration.StartsAt = _wordToPronounce.StartsAt;
                narration.EndsAt = _wordToPronounce.EndsAt;
            }
            else
            {
                // The end bound is exclusive, so with words at 2.0–2.5 s and 2.5–3.1 s a position
                // of exactly 2.5 s picks the second word; if nothing matches, the narration keeps
                // its default span.
                var word = words.FirstOrDefault(x => x.StartsAt <= _storyPlayer.Position && _storyPlayer.Position < x.EndsAt);
                if (word != null)
                {
                    narration.StartsAt = word.StartsAt;
                    narration.EndsAt = word.EndsAt;
                }
            }
            return narration;
        }

        /// <summary>
        /// Reads local data only: the four repository reads run on pool threads while the caller
        /// blocks until all of them finish.
        /// </summary>
        public (List<Word> words, List<Illustration> pictures) Get()
        {
            // run in parallel
            var readingChapterTask = Task.Run(() => _repository.GetReadingChapter(_chapter.Id));
            var wordsTask = Task.Run(() => _repository.GetWords(_chapter.Id));
            var pictureTask = Task.Run(() => _repository.GetPictures(_chapter.Id));
            var wordOverridesTask = Task.Run(() => _repository.GetWordOverrides(_chapter.Id));

            // Blocks the calling thread; a failure in any read is thrown here wrapped in an
            // AggregateException.
            Task.WaitAll(readingChapterTask, wordsTask, pictureTask, wordOverridesTask);
            _wordOverrides = wordOverridesTask.Result;
            _readingChapter = readingChapterTask.Result;
            // Without a chapter record, callers get empty lists, while _wordOverrides still holds
            // what was read.
            if (_readingChapter == null)
            {
                return (new List<Word>(), new List<Illustration>());
            }
            return (wordsTask.Result, pictureTask.Result);
        }

        /// <summary>
        /// Compares the local chapter version with the server's. If they are equal, only missing
        /// files are fetched and (null, null) is returned, so the caller keeps what Get gave it.
        /// Otherwise the response replaces the local words, pictures and overrides and is returned.
        /// With waitForFilesToDownload false, saving and file downloads go on in the background and
        /// their errors are not rethrown.
        /// </summary>
        public async Task<(List<Word> words, List<Illustration> pictures)> Download(bool waitForFilesToDownload)
        {
            // get local data
            if (_readingChapter == null)
            {
                _readingChapter = _repository.GetReadingChapter(_chapter.Id);
            }
            // Version 0 is sent when nothing is stored locally; the equality check below also
            // requires a stored chapter, so a missing chapter always leads to a full save.
            int localVersion = 0;
            if (_readingChapter != null)
            {
                localVersion = _readingChapter.Version;
            }

            // The tasks below catch their own errors into these variables so they can be rethrown
            // after waiting; data and file errors are kept apart because a data error is thrown
            // before the chapter record is saved.
            Exception filesException = null;
            Exception dataException = null;

            // download and check version
            var response = await _server.GetReading(_chapter, localVersion);
            // Equal versions mean the stored data is current: local 3 and server 3 takes this
            // branch, while local 3 and server 4 falls through to the full save.
            if (_readingChapter != null && response.ReadingChapter.Version == _readingChapter.Version)
            {
                var downloadFilesOnly = Task.Run(async () =>
                {
                    try
                    {
                        await DownloadFiles(response.Illustrations);
                    }
                    catch (Exception e)
                    {
                        filesException = e;
                    }
                });
                if (waitForFilesToDownload)
                {
                    await Task.WhenAll(new List<Task>
                        {
                            downloadFilesOnly
                        });
                    if (filesException != null)
                    {
                        throw filesException;
                    }
                }
                // Overrides are reloaded because StartShadowing and Pronounce read them, and
                // Download can run without an earlier Get.
                _wordOverrides = _repository.GetWordOverrides(_chapter.Id);
                return (null, null);
            }
            // Set before the background work so DownloadFiles, which checks and stores files
            // against _readingChapter, works with the new chapter.
            _readingChapter = response.ReadingChapter;
            var wordsTask = Task.Run(() =>
            {
                try
                {
                    _repository.Save(_chapter, response.Words);
                }
                catch (Exception e)
                {
                    dataException = e;
                }
            });
            var picturesTask = Task.Run(() =>
            {
                try
                {
                    _repository.Save(_chapter, response.Illustrations);
                }
                catch (Exception e)
                {
                    filesException = e;
                }
            });
            var wordOverridesTask = Task.Run(() =>
            {
                try
                {
                    _repository.Save(_chapter, response.WordOverrides);
                }
                catch (Exception e)
                {
                    filesException = e;
                }
            });
            var downloadFiles = Task.Run(async () =>
            {
                try
                {
                    await DownloadFiles(response.Illustrations);
                }
                catch (Exception e)
                {
                    filesException = e;
                }
            });

            if (waitForFilesToDownload)
            {
                await Task.WhenAll(new List<Task>
                {
                    wordsTask,
                    picturesTask,
                    wordOverridesTask,
                    downloadFiles
                });
                if (dataException != null)
                {
                    throw dataException;
                }
                // The chapter record is saved only after words, pictures and overrides are saved
                // without error, so a failed data save leaves the stored version unchanged.
                _repository.Save(_readingChapter);
                // File errors are thrown only after the chapter record is saved, so the data stays
                // current and a retry with the same version takes the files-only branch.
                if (filesException != null)
                {
                    throw filesException;
                }
            }
            else
            {
                // A dedicated thread waits for all four tasks and then saves the chapter record;
                // each task catches its own errors, so this save happens even when one of them
                // failed.
                new System.Threading.Thread(async () =>
                {
                    await Task.WhenAll(new List<Task>
                    {
                        wordsTask,
                        picturesTask,
                        wordOverridesTask,
                        downloadFiles
                    });
                    _repository.Save(_readingChapter);
                }).Start();
            }
            // Overrides are taken from the response even if saving them is still running.
            _wordOverrides = response.WordOverrides;

            return (response.Words, response.Illustrations);
        }

        /// <summary>
        /// Fetches the chapter audio if it is absent, then each missing picture, then sets the
        /// Reading flag on the chapter's download record and notifies the client. An exception from
        /// any download skips both the record update and the notification.
        /// </summary>
        private async Task DownloadFiles(List<Illustration> pictures)
        {
            if (_deviceStorage.FileExists(_readingChapter) == false)
            {
                await _deviceStorage.DownloadAudio(_readingChapter);
            }
            foreach (var image in pictures)
            {
                // On devices other than phones, any picture with a non-blank Phone value is
                // skipped.
                if (DeviceInfo.Idiom != DeviceIdiom.Phone && String.IsNullOrWhiteSpace(image.Phone) == false)
                {
                    continue;
                }
                if (_deviceStorage.FileExists(_readingChapter, image) == false)
                {
                    await _deviceStorage.DownloadPictures(_readingChapter, image);
                }
            }

            // An existing record is reused, so setting Reading leaves its other fields as they
            // were.
            DownloadRecord downloadRecord = _sharedRepository.GetDownloadRecord(_chapter.Id);
            if (downloadRecord == null)
            {
                downloadRecord = new DownloadRecord(Course, _chapter);
            }
            downloadRecord.Reading = true;
            _sharedRepository.Save(downloadRecord);

            if (_client != null)
            {
                _client.OnDidDownload(_chapter);
            }
        }

        /// <summary>
        /// Returns both the on-device path and the server name for a picture; the local path is
        /// built from _readingChapter, so this is meant to follow Get or Download.
        /// </summary>
        public (string localFileName, string remoteFileName) GetUri(Illustration image)
        {
            string localFileName = _deviceStorage.GetLocalImageFile(_readingChapter, image);
            string remoteFileName = DataStorage.GetReadingPicture(1, image.File);
            return (localFileName, remoteFileName);
        }

        /// <summary>
        /// Clears the pronounced word so GetNarration follows the playback position again, then
        /// applies the speed and plays.
        /// </summary>
        public void Play(double speed = 1.0)
        {
            if (_readingChapter == null)
            {
                return;
            }
            if (_storyPlayer == null)
            {
                _storyPlayer = new DeviceStoryPlayer(_readingChapter, _deviceStorage, _client);
            }
            _wordToPronounce = null;
            // SetSpeed does nothing while shadowing and raises speeds below 0.3 to 0.3.
            SetSpeed(speed);
            _storyPlayer?.Play(TimeSpan.Zero);
        }

        public void Pause()
        {
            _storyPlayer?.Pause();
        }

        /// <summary>
        /// Fraction of a word's length added as silence after it while shadowing; the timer reads
        /// it at every pause, so a change made during a run affects later pauses.
        /// </summary>
        public double ShadowMultiplier { private get; set; }

        /// <summary>
        /// Plays the story one word at a time with a pause after each word. The timer alternates
        /// between choosing the next word and playing to its end, then pausing for the word's
        /// length times (1 + ShadowMultiplier). Calling this while a run is active only updates the
        /// multiplier and resets the speed to 1.0.
        /// </summary>
        public void StartShadowing(List<Word> words, double shadowMultiplier)
        {
            ShadowMultiplier = shadowMultiplier;
            if (_readingChapter == null)
            {
                return;
            }
            if (_storyPlayer == null)
            {
                _storyPlayer = new DeviceStoryPlayer(_readingChapter, _deviceStorage, _client);
            }
            // Shadowing plays at normal speed; this is set before the early return, so a repeat
            // call also resets the speed.
            _storyPlayer.SetSpeed(1.0);
            if (_isShadowing)
            {
                return;
            }
            _wordToPronounce = null;
            // A new run starts from the current position, not after the word an earlier run
            // ended on.
            _shadowingWord = null;
            _isShadowing = true;

            // Adjusts each word by the overrides: one with a matching StartsAt sets the end, and
            // one with a matching EndsAt sets the start. For example, words 1.0–1.4 and 1.4–1.9
            // with an override 1.0–1.9 both become 1.0–1.9.
            var shadowWords = new List<Word>();
            foreach (var word in words)
            {
                var newWord = new Word(word);

                var wordOverride = _wordOverrides.FirstOrDefault(x => x.StartsAt == word.StartsAt);
                if (wordOverride != null)
                {
                    newWord.EndsAt = wordOverride.EndsAt;
                }

                wordOverride = _wordOverrides.FirstOrDefault(x => x.EndsAt == word.EndsAt);
                if (wordOverride != null)
                {
                    newWord.StartsAt = wordOverride.StartsAt;
                }

                shadowWords.Add(newWord);
            }

            if (_storyPlayer.IsPlaying)
            {
                _storyPlayer.Pause();
            }

            // Stops the previous run's timer before replacing it.
            _shadowTimer?.Stop();

            _shadowTimer = new System.Timers.Timer();
            _shadowTimer.Interval = 250;
            // Each tick stops the timer and restarts it only with a new interval, so steps never
            // overlap. If the player is playing, the current word has ended and the tick pauses;
            // otherwise it chooses the next word and plays until that word's end.
            _shadowTimer.Elapsed += (sender, args) =>
            {
                _shadowTimer.Stop();
                _shadowTimer.Enabled = false;
                if (_isShadowing == false)
                {
                    return;
                }
                if (_storyPlayer.IsPlaying)
                {
                    // Playback with no chosen word ends the run instead of pausing on an unknown
                    // word.
                    if (_shadowingWord == null)
                    {
                        _storyPlayer.Pause();
                        _isShadowing = false;
                        return;
                    }
                    if (_shadowingWord.StartsAt == TimeSpan.Zero
                        && DeviceInfo.Platform == DevicePlatform.Android
                        && _storyPlayer.Position < _shadowingWord.EndsAt)
                    {
                        // on Android, let the first word finish before pausing
                        _shadowTimer.Interval = _shadowingWord.EndsAt.Subtract(_storyPlayer.Position).TotalMilliseconds;
                        _shadowTimer.Start();
                        return;
                    }
                    _storyPlayer.Pause();
                    // The pause lasts the word's length plus that length times ShadowMultiplier;
                    // for example, a 400 ms word with a multiplier of 1.5 waits 400 + 600 = 1000
                    // ms.
                    var interval = _shadowingWord.EndsAt.Subtract(_shadowingWord.StartsAt).TotalMilliseconds;
                    var wait = interval + interval * ShadowMultiplier;
                    _shadowTimer.Interval = wait;
                    if (_isShadowing == false)
                    {
                        return;
                    }
                    _shadowTimer.Enabled = true;
                    _shadowTimer.Start();
                    return;
                }
                else
                {
                    if (_shadowingWord == null)
                    {
                        // At position zero the earliest word starts the run; otherwise it is the
                        // word containing the paused position, with both ends inclusive.
                        if (_storyPlayer.Position == TimeSpan.Zero)
                        {
                            _shadowingWord = shadowWords.OrderBy(x => x.StartsAt).FirstOrDefault();
                        }
                        else
                        {
                            _shadowingWord = shadowWords.FirstOrDefault(x => x.StartsAt <= _storyPlayer.Position && x.EndsAt >= _storyPlayer.Position);
                        }
                    }
                    else
                    {
                        // Comparison by reference with the last list element ends the run after
                        // the final word.
                        if (_shadowingWord == shadowWords.Last())
                        {
                            _isShadowing = false;
                            return;
                        }
                        // The next word is the one that starts exactly where the current one ends.
                        var nextShadowWord = shadowWords.FirstOrDefault(x => x.StartsAt == _shadowingWord.EndsAt);
                        if (nextShadowWord == null)
                        {
                            // exception fallback - just in case end timestamps don't exactly match next starts timestamp.
                            var i = shadowWords.IndexOf(_shadowingWord);
                            nextShadowWord = shadowWords[i + 1];
                        }
                        _shadowingWord = nextShadowWord;
                    }
                    // No word contains the paused position, so the run stops.
                    if (_shadowingWord == null)
                    {
                        _isShadowing = false;
                        return;
                    }
                    if (_isShadowing == false)
                    {
                        return;
                    }
                    // Timed from the current position to the word's end, so resuming mid-word
                    // times only what remains; paused at 2.2 s in a word ending at 2.6 s gives 400
                    // ms.
                    var interval = _shadowingWord.EndsAt.Subtract(_storyPlayer.Position).TotalMilliseconds;
                    _shadowTimer.Interval = interval;
                    _shadowTimer.Enabled = true;
                    _shadowTimer.Start();
                    // TimeSpan.Zero is the default, so Play resumes from the paused position
                    // without seeking.
                    _storyPlayer.Play(TimeSpan.Zero);
                }
            };
            // The first tick comes after 250 ms and chooses the starting word, because
            // _shadowingWord is still null.
            _shadowTimer.Start();
        }

        /// <summary>
        /// Only clears the flag; the next tick sees it and returns without restarting the timer,
        /// leaving the player in whatever state it is in.
        /// </summary>
        public void StopShadowing()
        {
            _isShadowing = false;
        }

        /// <summary>
        /// Ends shadowing, releases the story player and stops the shadowing timer.
        /// </summary>
        public void Dispose()
        {
            _isShadowing = false;
            _storyPlayer?.Dispose();
            _shadowTimer?.Stop();
        }

        /// <summary>
        /// Ignored while shadowing, which keeps 1.0; for example, 0.25 is raised to 0.3, and no
        /// upper limit is applied here.
        /// </summary>
        public void SetSpeed(double speed)
        {
            if (_isShadowing)
            {
                return;
            }
            if (speed < 0.3)
            {
                speed = 0.3;
            }
            _storyPlayer?.SetSpeed(speed);
        }

        /// <summary>
        /// Creates the settings if none exist, so the size is saved even before any other setting
        /// has been stored.
        /// </summary>
        public void FontSizeChanged(double fontSize)
        {
            var userSettings = _sharedRepository.GetUserSettings();
            if (userSettings == null)
            {
                userSettings = new UserSettings();
            }
            userSettings.ReadingFontSize = fontSize;
            _sharedRepository.Save(userSettings);
        }

        /// <summary>
        /// Pauses, then plays from the word's StartsAt; ignored while shadowing so the timer stays
        /// in control of the player.
        /// </summary>
        public void PlayStoryFrom(Word word)
        {
            if (_isShadowing)
            {
                return;
            }
            if (_storyPlayer == null)
            {
                _storyPlayer = new DeviceStoryPlayer(_readingChapter, _deviceStorage, _client);
            }
            _storyPlayer.Pause();
            _storyPlayer.Play(word.StartsAt);
        }

        /// <summary>
        /// Text-to-speech runs first, then the chapter audio for the word unless a phrase is
        /// already playing.
        /// </summary>
        public async Task Pronounce(Word word)
        {
            _storyPlayer?.Pause();
            await _textToSpeech.Speak(Course, word.Target);

            // Created on the first pronunciation and reused after that.
            if (_phrasePlayer == null)
            {
                _phrasePlayer = new DevicePhrasePlayer(_readingChapter, _deviceStorage);
            }
            if (_phrasePlayer.IsPlaying)
            {
                return;
            }
            _wordToPronounce = null;
            // An override matching either end of the word replaces the whole span, so a word
            // inside a longer override plays the override's full span.
            var wordOverride = _wordOverrides.FirstOrDefault(x => x.StartsAt == word.StartsAt || x.EndsAt == word.EndsAt);
            if (wordOverride != null)
            {
                _wordToPronounce = new Word
                {
                    StartsAt = wordOverride.StartsAt,
                    EndsAt = wordOverride.EndsAt
                };
            }
            else
            {
                _wordToPronounce = word;
            }
            _phrasePlayer.Play(_wordToPronounce);
        }

        /// <summary>
        /// Returns 0.16 when no settings are stored; otherwise it returns the value that
        /// FontSizeChanged saved.
        /// </summary>
        public double GetFontSize()
        {
            var userSettings = _sharedRepository.GetUserSettings();
            if (userSettings == null)
            {
                return 0.16;
            }
            return userSettings.ReadingFontSize;
        }

        public void Delete(Chapter chapter)
        {
            _repository.Delete(chapter);
        }

        public StorySettings GetStorySettings()
        {
            return _repository.GetStorySettings(_chapter.Id);
        }

        public void UpdateSettings(StorySettings storySettings)
        {
            _repository.Save(storySettings);
        }

        /// <summary>
        /// Agreement is stored as a timestamp; a default DateTime, as in new settings, means the
        /// user has not agreed.
        /// </summary>
        public bool DidAgreeToRateApp()
        {
            var userSettings = _sharedRepository.GetUserSettings();
            if (userSettings == null)
            {
                return false;
            }
            if (userSettings.RatedAppDateTime == default)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the current local time, which DidAgreeToRateApp treats as agreement.
        /// </summary>
        public void OnAgreedToRateApp()
        {
            var userSettings = _sharedRepository.GetUserSettings();
            if (userSettings == null)
            {
                userSettings = new UserSettings();
            }
            userSettings.RatedAppDateTime = DateTime.Now;
            _sharedRepository.Save(userSettings);
        }
    }
}
