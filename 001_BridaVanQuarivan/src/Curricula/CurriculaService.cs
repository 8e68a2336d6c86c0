/*
 * Coordinates a course's chapters between the server, the local chapter database and each learning
 * component's download and delete services, and keeps the user's language settings. GetChapters
 * loads the stored chapters and download records into fields that DownloadChapters later compares
 * with the server list, so GetChapters must be called first on the same instance. Download fetches
 * the four components of one chapter in parallel and saves a download record only when none of
 * them failed. Delete removes those components and the record.
 */
using BridaVan.Quarivan.Curricula.Repositories;
using BridaVan.Quarivan.FlashCards;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Shared.Repositories;
using BridaVan.Quarivan.Speaking.Chapters;
using BridaVan.Quarivan.Listening;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BridaVan.Quarivan.Reading;
using BridaVan.Quarivan.Shared.Device;

namespace BridaVan.Quarivan.Curricula
{
    public class CurriculaService
    {
        #region Properties

        /// <summary>
        /// Set only by the Course constructor. With the parameterless one it stays null, and is
        /// still passed to the reading and listening services and to new download records.
        /// </summary>
        private readonly Course _course;
        /// <summary>
        /// Filled by GetChapters, sorted by Index, and read by DownloadChapters for its change
        /// check.
        /// </summary>
        private List<Chapter> _chapters;
        /// <summary>
        /// Filled by GetChapters and handed back unchanged by DownloadChapters when the server list
        /// differs.
        /// </summary>
        private List<DownloadRecord> _downloadRecords;

        private readonly ICurriculumRepository _repository;
        private readonly ISharedRepository _sharedRepository;

        #endregion Properties

        #region ClientMethods

        /// <summary>
        /// Both repositories are created here rather than passed in, so each instance opens its own
        /// chapter database connection and has its own repository flag; that flag only makes calls
        /// on the same repository wait for each other.
        /// </summary>
        public CurriculaService()
        {
            _repository = new CurriculumRepository();
            _sharedRepository = new SharedRepository();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the repositories exist before the
        /// course is stored.
        /// </summary>
        public CurriculaService(Course course) : this()
        {
            _course = course;
        }

        #endregion ClientMethods

        #region Methods

        /// <summary>
        /// Reads the course's stored chapters, orders them by Index and loads the course's download
        /// records. Both lists are kept in fields as well as returned.
        /// </summary>
        public (List<Chapter> Chapters, List<DownloadRecord> DownloadRecords) GetChapters(Course course)
        {
            _chapters = _repository.GetChapters(course);
            _chapters = _chapters.OrderBy(x => x.Index).ToList();

            _downloadRecords = _sharedRepository.GetDownloadRecords(course.Id);

            return (_chapters, _downloadRecords);
        }

        /// <summary>
        /// Returns the server's chapter list with the cached download records when it differs from
        /// the cached list, or two empty lists when nothing changed. Example: 5 cached chapters and
        /// 6 from the server return the 6 at the count check; 5 and 5 with one Modified value
        /// different return at that chapter; 5 matching chapters return the empty lists.
        /// </summary>
        public async Task<(List<Chapter> Chapters, List<DownloadRecord> DownloadRecords)> DownloadChapters(Course course)
        {
            var server = new Curricula.Servers.CurriculaServer();

            var chapters = await server.GetChapters(course.Id);

            // order so that the comparison will work as the database is in order
            if (chapters.Any())
            {
                chapters = chapters.OrderBy(x => x.Index).ToList();
            }

            // The save runs on its own thread and is not awaited, so this method may return before
            // the database holds the new list. A GetChapters call made while the save holds the
            // repository's flag waits for it to finish.
            var thread = new Thread(() =>
            {
                try
                {
                    _repository.Save(chapters);
                }
                catch (Exception e)
                {
                    // A failed save keeps the old list, and the next load saves the list again.
                    e.TrackError("Course", course);
                }
            });

            thread.Start();
        

            // _chapters must already be filled by GetChapters. This count check alone catches
            // added or removed chapters.
            if (_chapters.Count() != chapters.Count)
            {
                // maybe number of chapters changed
                return (chapters, _downloadRecords);
            }

           
                // Each server chapter must match a cached chapter by Id and by Modified. The first
                // mismatch ends the loop.
                foreach (var chapter in chapters)
                {
                    var localChapter = _chapters.FirstOrDefault(x => x.Id == chapter.Id);

                    // maybe a new curriculum version was uploaded
                    if (localChapter == null)
                    {
                        return (chapters, _downloadRecords);
                    }

                    if (localChapter.Modified != chapter.Modified)
                    {
                        // maybe a chapter version upgrade needs to be made
                        return (chapters, _downloadRecords);
                    }
                }
    
            // Reached only when the counts match and every chapter matches by Id and Modified.
            return (new List<Chapter>(), new List<DownloadRecord>());
        }

        /// <summary>
        /// Removes the chapter's folder, then its speaking, reading, listening and flashcard data,
        /// then its download record, in that order. An exception in any step stops the steps after
        /// it.
        /// </summary>
        public void Delete(Chapter chapter)
        {
            // chapter folder
            var deviceStorage = new Curricula.Device.DeviceStorage();
            deviceStorage.Delete(chapter);

            // speaking
            var speakingDownloadService = new DownloadService();
            speakingDownloadService.Delete(chapter);

           
            // reading
            var service  = new ReadingService(_course, chapter);
            service.Delete(chapter);

            // listening
            var listeningService = new ListeningService(_course, chapter);
            listeningService.Delete(chapter);

            // flashcards
            var flashcardService = new FlashCardService();
            flashcardService.Delete(chapter);

            // sharedservice
            var downloadRecord = _sharedRepository.GetDownloadRecord(chapter.Id);
            _sharedRepository.Delete(downloadRecord);
        }

        /// <summary>
        /// Returns at once when the chapter has no reading component. DownloadListening,
        /// DownloadSpeaking and DownloadFlashCards below work the same way, each with its own flag.
        /// </summary>
        public async Task DownloadReading(Chapter chapter)
        {
            if (!chapter.Reading)
            {
                return;
            }

            var storyservice = new ReadingService(_course, chapter);

            await storyservice.Download(true);
        }

        public async Task DownloadListening(Chapter chapter)
        {
            if (!chapter.Listening)
            {
                return;
            }

            var listeningService = new ListeningService(_course, chapter);
            await listeningService.Download();
        }

        public async Task DownloadSpeaking(Chapter chapter)
        {
            if (!chapter.Speaking)
            {
                return;
            }

            var speakingService = new DownloadService();
            await speakingService.DownloadChapter(chapter.Id);
        }

        public async Task DownloadFlashCards(Chapter chapter)
        {
            if (!chapter.FlashCards)
            {
                return;
            }

            var flashCardService = new FlashCardService();

            await flashCardService.Download(chapter);
        }

        /// <summary>
        /// Returns the stored settings. On first use it creates them from the UI culture's
        /// two-letter language and saves them, so later calls read the stored copy. Example: a UI
        /// culture of es-MX gives es and Spanish; fr-FR gives fr and English.
        /// </summary>
        public UserSettings GetUserSettings()
        {
            var userSettings = _sharedRepository.GetUserSettings();

            if (userSettings != null)
            {
                return userSettings;
            }

            var culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            userSettings = new UserSettings();

            if (culture == "es")
            {
                userSettings.TaughtIn = TaughtIn.Spanish;
            }
            else
            {
                userSettings.TaughtIn = TaughtIn.English;
            }
            
            _sharedRepository.Save(userSettings);

            return userSettings;
        }

        /// <summary>
        /// When nothing is stored, the new settings get only the given TaughtIn, not the culture
        /// default that GetUserSettings would pick.
        /// </summary>
        public void SetTaughtIn(TaughtIn taughtIn)
        {
            var userSettings = _sharedRepository.GetUserSettings();

            if (userSettings == null)
            {
                userSettings = new UserSettings();
            }

            userSettings.TaughtIn = taughtIn;
            _sharedRepository.Save(userSettings);
        }

        public void SetLastCourse(Course course)
        {
            var userSettings = _sharedRepository.GetUserSettings();

            if (userSettings == null)
            {
                userSettings = new UserSettings();
            }

            // Any course not taught in English is recorded as the last Spanish course.
            if (course.TaughtIn == TaughtIn.English)
            {
                userSettings.LastEnglishCourseId = course.Id;
            }
            else
            {
                userSettings.LastSpanishCourseId = course.Id;
            }
            
            _sharedRepository.Save(userSettings);
        }

        /// <summary>
        /// Downloads all four components of one chapter at the same time and, only if all succeed,
        /// saves and returns a download record.
        /// </summary>
        public async Task<DownloadRecord> Download(Chapter chapter, bool skipReading)
        {
            Exception readingException = null;
            Exception speakingException = null;
            Exception listeningException = null;
            Exception flashcardsException = null;

            // Each task stores its exception instead of throwing, so every component finishes its
            // attempt and the checks below decide which failure surfaces.
            var readingTask = Task.Run(async () =>
            {
                try
                {
                    // component was downloaded during course download
                    if (!skipReading)
                    {
                        await DownloadReading(chapter);
                    }
                }
                catch (Exception e)
                {
                    readingException = e;
                }
                                       
            });

            var speakingTask = Task.Run(async () =>
            {
                try
                {
                    await DownloadSpeaking(chapter);
                }
                catch (Exception e)
                {
                    speakingException = e;
                }
                
            });

            var listeningTask = Task.Run(async () =>
            {
                try
                {
                    await DownloadListening(chapter);
                }
                catch (Exception e)
                {
                    listeningException = e;
                }

            });

            var flashcardsTask = Task.Run(async () =>
            {
                try
                {
                    await DownloadFlashCards(chapter);
                }
                catch (Exception e)
                {
                    flashcardsException = e;
                }

            });

            await Task.WhenAll(readingTask, speakingTask, listeningTask, flashcardsTask);

            // Only the first failure in the order reading, speaking, listening, flashcards is
            // thrown. Later ones are dropped, and no record is saved. Example: if speaking and
            // flashcards both fail, the speaking exception is thrown.
            if (readingException != null)
            {
                throw readingException;
            }

            if (speakingException != null)
            {
                throw speakingException;
            }

            if (listeningException != null)
            {
                throw listeningException;
            }

            if (flashcardsException != null)
            {
                throw flashcardsException;
            }

            // Flags are copied from the chapter, so Reading is set even when skipReading skipped
            // its download in this call. Flags for components the chapter lacks stay as the
            // constructor left them.
            var downloadRecord = new DownloadRecord(_course, chapter);

            if (chapter.Reading)
            {
                downloadRecord.Reading = true;
            }

            if (chapter.Speaking)
            {
                downloadRecord.Speaking = true;
            }

            if (chapter.Listening)
            {
                downloadRecord.Listening = true;
            }

            if (chapter.FlashCards)
            {
                downloadRecord.FlashCards = true;
            }

            _sharedRepository.Save(downloadRecord);

            return downloadRecord;
        }

        /// <summary>
        /// Delegates to the speaking DownloadService by chapter Id.
        /// </summary>
        public Speaking.Chapters.Models.SpeakingChapter GetSpeakingChapter(Chapter chapter)
        {
            var speakingService = new DownloadService();
            return speakingService.GetSpeakingChapter(chapter.Id);
       
        }

        #endregion Methods
     }
}
