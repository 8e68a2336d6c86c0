using BridaVan.Quarivan.Listening.Device;
using BridaVan.Quarivan.Listening.Repositories;
using BridaVan.Quarivan.Listening.Servers;
using BridaVan.Quarivan.Listening.Servers.Responses;
using BridaVan.Quarivan.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using BridaVan.Quarivan.Listening.Enums;
using BridaVan.Quarivan.Shared.Repositories;

namespace BridaVan.Quarivan.Listening
{
    /// <summary>
    /// Coordinates one chapter's listening exercise: download, local storage, playback, answer
    /// checking and saved progress.
    /// </summary>
    public class ListeningService
    {
        readonly Chapter _chapter;
        readonly Course _course;
        readonly ListeningRepository _listeningRepository;
        readonly ListeningServer _listeningServer;
        readonly DeviceStorage _deviceStorage;
        readonly Shared.Device.ISoundPlayer _soundPlayer;

        DevicePlayer _devicePlayer;
        List<Models.Sentence> _sentences;

        public ListeningService(Course course, Chapter chapter)
        {
            _course = course;
            _chapter = chapter;
            _listeningRepository = new ListeningRepository();
            _listeningServer = new ListeningServer();
            _deviceStorage = new DeviceStorage();
            _soundPlayer = DependencyService.Get<Shared.Device.ISoundPlayer>(DependencyFetchTarget.NewInstance);
        }

        public async Task Download()
        {
            // The stored version is sent to the server so it can tell whether the device copy is
            // current; a chapter never stored asks for version 0.
            var chapter = _listeningRepository.GetListeningChapter(_chapter.Id);
            var version = 0;
            if (chapter != null)
                version = chapter.Version;

            var response = await _listeningServer.GetListening(_chapter.Id, version);

            // Same version means the sentences are already stored, so only the audio file is
            // checked and fetched if missing.
            if (response.Chapter.Version == version)
            {
                await DownloadFile(response.Chapter);
                return;
            }
            Exception dataException = null;
            Exception fileException = null;
            // Sentences and audio are saved in parallel; each task records its own exception so
            // both run to the end before anything is rethrown.
            var saveDataResult = Task.Run(() =>
            {
                try
                {
                    _listeningRepository.Save(_chapter.Id, response.Sentences);
                }
                catch (Exception ex)
                {
                    // Caller needs to handle this and let the user know a download failed
                    dataException = ex;
                }
            });

            var saveFileResult = Task.Run(async () =>
            {
                try
                {
                    await DownloadFile(response.Chapter);
                }
                catch (Exception ex)
                {
                    fileException = ex;
                }
            });

            await Task.WhenAll(saveDataResult, saveFileResult);
            // We will not save the listening chapter until the db and file have downloaded
            // If either failed we will try again later when the user clicks the download button again

            if (dataException != null)
            {
                throw dataException;
            }

            // The chapter row carries the version, so saving it marks the download as done. A
            // sentence failure throws before this, so the next call sees the old version and
            // retries; an audio failure still saves it, and later calls only re-check the file.
            _listeningRepository.Save(response.Chapter);

            if (fileException != null)
            {
                throw fileException;
            }
        }

        /// <summary>
        /// Skips the network when the audio for this chapter and version is already on disk.
        /// </summary>
        private async Task DownloadFile(Models.ListeningChapter chapter)
        {
            if (!_deviceStorage.FileExists(chapter))
            {
                await _deviceStorage.DownloadAudio(chapter);
            }
        }

        /// <summary>
        /// Must run before GetScore, Play, SubmitAnswer, Execute, GetNextSentence, StartOver or
        /// GetListOfAnswers, which all use the sentences and player loaded here.
        /// </summary>
        public async Task<List<Models.Sentence>> GetTranslationExam()
        {
            _sentences = _listeningRepository.GetSentences(_chapter.Id);
            var chapter = _listeningRepository.GetListeningChapter(_chapter.Id);
            if (!_sentences.Any() || chapter == null)
            {
                // The sentences could have been deleted if previous device storage is erased
                // Since there is a DELETE feature, the user may accidently delete and need to service us again
                // Delete removes only the chapter row, so a missing row is fetched the same way.
                var response = await _listeningServer.GetListening(_chapter.Id, 0);
                _sentences = response.Sentences;
                // Server sentences are not written to the database here, only held in memory for
                // this session.
                chapter = response.Chapter;
            }

            _devicePlayer = new DevicePlayer(chapter);
            var translations = _listeningRepository.GetTranslations(chapter.Id);
            // Saved results are copied onto the sentences by Id; results whose sentence is missing
            // are ignored.
            foreach (var translation in translations)
            {
                var sentence = _sentences.FirstOrDefault(x => x.Id == translation.SentenceId);
                if (sentence != null)
                    sentence.Status = translation.Status;
            }
            return _sentences;
        }

        public (int Passed, int Failed, int Total) GetScore()
        {
            var passed = _sentences.Count(x => x.Status == TranslationStatus.Passed);
            var failed = _sentences.Count(x => x.Status == TranslationStatus.Failed);
            var total = _sentences.Count();
            return (passed, failed, total);
        }

        public void Play(Models.Sentence sentence)
        {
            _devicePlayer.Play(sentence.StartsAt);
        }

        public bool SubmitAnswer(string text, Models.Sentence sentence)
        {
            // Case and surrounding spaces are ignored, so " Hola " matches "hola"; inner spacing
            // and punctuation must match exactly.
            if (text.ToLower().Trim() == sentence.Answer.ToLower().Trim())
            {
                sentence.Status = TranslationStatus.Passed;
                // The passed-in sentence may be a different object from the one in the list, so
                // both are updated to keep the score in step.
                _sentences.First(x => x.Id == sentence.Id).Status = TranslationStatus.Passed;
            }
            else
            {
                sentence.Status = TranslationStatus.Failed;
                _sentences.First(x => x.Id == sentence.Id).Status = TranslationStatus.Failed;
            }
            var translation = new Models.Translation();
            translation.ChapterId = _chapter.Id;
            translation.SentenceId = sentence.Id;
            translation.Status = sentence.Status;
            // Translation is keyed by SentenceId, so a new answer replaces the earlier result for
            // that sentence.
            _listeningRepository.Save(translation);

            return translation.Status == TranslationStatus.Passed;
        }

        public void Pause()
        {
            _devicePlayer?.Pause();
        }

        /// <summary>
        /// Called repeatedly while audio plays; pauses when the position is within half a second
        /// either side of the sentence end, e.g. EndsAt 12.0s pauses anywhere from 11.5s to 12.5s.
        /// </summary>
        public bool Execute(Models.Sentence sentence)
        {
            // Return true if you should translate
            // This checks for when the audio finishes that sentence and ready to translate.
            // The audio life file will be ahead of the sentences so we need to wait for it to line up with the sentence before asking the user to translate. Allowing the translation to appear in time with the written text.      
            if (!_devicePlayer.IsPlaying)
            {
                // Not playing, so there is nothing to line up with yet.
                return false;
            }

            var currentPosition = _devicePlayer.CurrentTime;
            if (currentPosition >= sentence.EndsAt.Add(TimeSpan.FromMilliseconds(-500)))
            {
                // Subtracted half a second to get a potion a bit less than ends at
                if (currentPosition <= sentence.EndsAt.Add(TimeSpan.FromMilliseconds(500)))
                {
                    // Add half a second to get a potion within half a second over ends at
                    _devicePlayer.Pause();
                }
            }
            // The return value reports buffering, not whether the pause above happened.
            return _devicePlayer.IsBuffering;
        }

        /// <summary>
        /// Unanswered sentences come first, then failed ones for a retry; null once every sentence
        /// has passed.
        /// </summary>
        public Models.Sentence GetNextSentence()
        {
            var item = _sentences.FirstOrDefault(x => x.Status == TranslationStatus.NotSet);
            if (item == null)
            {
                item = _sentences.FirstOrDefault(x => x.Status == TranslationStatus.Failed);
            }
            return item;
        }

        public void StartOver()
        {
            foreach (var sentence in _sentences)
            {
                sentence.Status = TranslationStatus.NotSet;
            }

            // Clears memory and the database together so a reload does not bring old results back.
            _listeningRepository.DeleteTranslations(_chapter.Id);
        }

        /// <summary>
        /// Returns four choices: the correct answer at a random position plus three distinct other
        /// answers, or as many other answers as a shorter chapter has.
        /// </summary>
        public List<string> GetListOfAnswers(Models.Sentence sentence)
        {
            var list = new List<string>();
            var max = _sentences.Count;
            var rnd = new Random();
            var wrongCount = Math.Min(3, _sentences.Select(x => x.Answer).Where(x => x != sentence.Answer).Distinct().Count());

            // Loops until three distinct wrong answers are found, or all that the chapter has.
            while (list.Count != wrongCount)
            {
                var randomIndex = rnd.Next(0, max);
                var answer = _sentences[randomIndex].Answer;
                if (answer != sentence.Answer)
                {
                    if (!list.Contains(answer))
                    {
                        list.Add(answer);
                    }
                }
            }
            // The upper bound is exclusive, giving positions 0 to 3 in the four-item list.
            var index = rnd.Next(0, list.Count + 1);
            list.Insert(index, sentence.Answer);
            return list;
        }

        public void PlayWrong()
        {
            _soundPlayer.PlayWrong();
        }

        public void PlayRight()
        {
            _soundPlayer.PlayRight();
        }

        /// <summary>
        /// Removes only the chapter row; sentences, translations and the audio file stay. A chapter
        /// never downloaded is a no-op.
        /// </summary>
        public void Delete(Chapter chapter)
        {
            var listeningChapter = _listeningRepository.GetListeningChapter(chapter.Id);
            if (listeningChapter == null)
            {
                return;
            }

            _listeningRepository.Delete(listeningChapter);
        }

        public bool DidAgreeToRateApp()
        {
            var sharedRepository = new SharedRepository();
            var userSettings = sharedRepository.GetUserSettings();
            if (userSettings == null)
            {
                return false;
            }

            // A default DateTime means the rating date was never set.
            if (userSettings.RatedAppDateTime == default(DateTime))
            {
                return false;
            }

            return true;
        }

        public void OnAgreedToRateApp()
        {
            var sharedRepository = new SharedRepository();
            var userSettings = sharedRepository.GetUserSettings();
            if (userSettings == null)
            {
                userSettings = new UserSettings();
            }

            userSettings.RatedAppDateTime = DateTime.Now;
            sharedRepository.Save(userSettings);
        }
    }
}
