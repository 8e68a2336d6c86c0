using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Chapters.Server;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using BridaVan.Quarivan.Speaking.Lessons.Repositories;
using BridaVan.Quarivan.Speaking.Tests.Models;
using BridaVan.Quarivan.Speaking.Tests.Repositories;

namespace BridaVan.Quarivan.Speaking.Chapters
{
    /// <summary>
    /// Downloads and deletes one chapter's speaking component: its lessons and tests with their
    /// phrases, words, pronunciations, questions and answers, and their audio.
    /// </summary>
    public class DownloadService
    {
        private readonly LessonRepository _lessonRepository;
        private readonly TestRepository _testRepository;
        private readonly ChaptersServer _server;

        public DownloadService()
        {
            _lessonRepository = new LessonRepository();
            _testRepository = new TestRepository();
            _server = new ChaptersServer();
        }

        /// <summary>
        /// Never null: a chapter not yet downloaded gives the chapter with Version 0.
        /// </summary>
        public SpeakingChapter GetSpeakingChapter(Guid chapterId)
        {
            return _lessonRepository.GetSpeakingChapter(chapterId);
        }

        /// <summary>
        /// Syncs one chapter with the server. It sends the local version, 0 when the chapter was
        /// never stored, so a first download always gets full data back.
        /// </summary>
        public async Task DownloadChapter(Guid chapterId)
        {
            var speakingChapter = GetSpeakingChapter(chapterId);

            var response = await _server.GetChapter(speakingChapter);

            // Same version means the local data is current, so only audio files missing on disk
            // are fetched, for the lessons and tests already stored.
            if (response.SpeakingChapter.Version == speakingChapter.Version)
            {
                await DownloadFiles(speakingChapter,
                                    _lessonRepository.GetLessons(speakingChapter),
                                    _testRepository.GetTests(speakingChapter));
                return;
            }

            // Only one failure of each kind is kept: if both saves throw, the last one to write
            // wins.
            Exception dataException = null;
            Exception filesException = null;
            // Lessons and tests live in different databases, so they are saved in parallel, and
            // the audio download runs alongside them.
            var lessonsTask = Task.Run(() =>
                                       {
                                           try
                                           {
                                               _lessonRepository.Save(chapterId, response.Lessons);
                                               _lessonRepository.Save(chapterId, response.Phrases);
                                               _lessonRepository.Save(chapterId, response.Words);
                                               _lessonRepository.Save(chapterId, response.Pronunciations);
                                           }
                                           catch (Exception exception)
                                           {
                                               dataException = exception;
                                           }
                                       });
            var testsTask = Task.Run(() =>
                                     {
                                         try
                                         {
                                             _testRepository.Save(chapterId, response.Tests);
                                             _testRepository.Save(chapterId, response.Questions);
                                             _testRepository.Save(chapterId, response.Answers);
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
                                             await DownloadFiles(response.SpeakingChapter, response.Lessons, response.Tests);
                                         }
                                         catch (Exception exception)
                                         {
                                             filesException = exception;
                                         }
                                     });
            await Task.WhenAll(lessonsTask, testsTask, filesTask);
            if (dataException != null)
            {
                throw dataException;
            }

            // The new chapter version is stored only after every data save succeeded, so a failed
            // save leaves the old version and the next call fetches again. A failed file download
            // does not block this: a later call with a matching version retries the missing
            // files.
            _lessonRepository.Save(response.SpeakingChapter);
            if (filesException != null)
            {
                throw filesException;
            }
        }

        /// <summary>
        /// Skips files already on disk, so it can be run again after a partial download. The files
        /// go to the folder of the given chapter version.
        /// </summary>
        private async Task DownloadFiles(SpeakingChapter speakingChapter, List<Lesson> lessons, List<Test> tests)
        {
            var lessonStorage = new Lessons.Device.DeviceStorage(speakingChapter);
            foreach (var lesson in lessons)
            {
                if (!lessonStorage.FileExists(lesson))
                {
                    await lessonStorage.DownloadAudio(lesson);
                }
            }

            var testStorage = new Tests.Device.DeviceStorage(speakingChapter);
            foreach (var test in tests)
            {
                if (!testStorage.FileExists(test))
                {
                    await testStorage.DownloadAudio(test);
                }
            }
        }

        /// <summary>
        /// Removes the chapter's rows and its chapter row, so the next download fetches it whole.
        /// The repositories replace a chapter's rows on save, so saving empty lists clears them;
        /// pronunciations stay, as their save ignores an empty list. The audio goes with the
        /// chapter folder, which the caller deletes.
        /// </summary>
        public void Delete(Chapter chapter)
        {
            _lessonRepository.Save(chapter.Id, new List<Lesson>());
            _lessonRepository.Save(chapter.Id, new List<Phrase>());
            _lessonRepository.Save(chapter.Id, new List<Word>());
            _testRepository.Save(chapter.Id, new List<Test>());
            _testRepository.Save(chapter.Id, new List<Question>());
            _testRepository.Save(chapter.Id, new List<Answer>());
            _lessonRepository.Delete(GetSpeakingChapter(chapter.Id));
        }
    }
}
