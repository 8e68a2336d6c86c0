/*
 * Tests of CurriculaService and the curricula server, run against a test server and a fresh data
 * folder. They cover the language of instruction picked from the UI culture, the last course kept
 * for each language of instruction, chapter lists that are downloaded once and then come back
 * empty, chapter downloads that write part folders and download records, deletion, and the error
 * for an unknown course. After each change the tests build a new service or repository, so they
 * check what was stored and not what one instance keeps in memory.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BridaVan.Quarivan.Curricula;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Shared.Repositories;
using Xunit;

namespace Quarivan.Tests
{
    public class CurriculaTests
    {
        /// <summary>
        /// Shared by the tests; its Id is the key under which download records are read back.
        /// </summary>
        private static readonly Course Latin = new Course(TargetLanguage.Latin, TaughtIn.English);

        [Fact]
        public void LanguageOfInstructionFollowsTheDeviceAndKeepsTheLastCoursePerLanguage()
        {
            // Each culture check gets a fresh folder, so the service built for that culture finds
            // no settings stored by an earlier one.
            TestData.NewFolder();
            // The UI culture is saved and restored in finally, so later tests on this thread do
            // not run under es-MX or fr-FR.
            var culture = CultureInfo.CurrentUICulture;
            try
            {
                // A Spanish culture from a region other than Spain is still expected to give
                // Spanish instruction.
                CultureInfo.CurrentUICulture = new CultureInfo("es-MX");
                Assert.Equal(TaughtIn.Spanish, new CurriculaService().GetUserSettings().TaughtIn);

                TestData.NewFolder();
                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                // For a French UI culture the test expects the service to fall back to English.
                Assert.Equal(TaughtIn.English, new CurriculaService().GetUserSettings().TaughtIn);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }

            var service = new CurriculaService();
            service.SetTaughtIn(TaughtIn.Spanish);
            // The French and Italian courses are taught in different languages, so each is stored
            // under its own language and the second does not replace the first.
            service.SetLastCourse(new Course(TargetLanguage.French, TaughtIn.Spanish));
            service.SetLastCourse(new Course(TargetLanguage.Italian, TaughtIn.English));

            // a new service reads what the last one stored
            var settings = new CurriculaService().GetUserSettings();
            Assert.Equal(TaughtIn.Spanish, settings.TaughtIn);
            Assert.Equal(new Course(TargetLanguage.French, TaughtIn.Spanish).Id, settings.LastSpanishCourseId);
            Assert.Equal(new Course(TargetLanguage.Italian, TaughtIn.English).Id, settings.LastEnglishCourseId);
        }

        [Fact]
        public async Task ChaptersComeFromTheServerThenNothingWhenUnchanged()
        {
            await using var server = await TestData.StartServer();
            var service = new CurriculaService(Latin);

            // Nothing is stored locally yet, so the local chapter list starts empty.
            Assert.Empty(service.GetChapters(Latin).Chapters);
            var fromServer = await service.DownloadChapters(Latin);
            Assert.Equal(new[] { TestData.Chapter1, TestData.Chapter2 }, fromServer.Chapters.Select(x => x.Id));

            // the save runs on its own thread
            await Task.Delay(500);
            // A second service reads the two saved chapters, and its download returns empty
            // chapter and record lists because the server has nothing new.
            var again = new CurriculaService(Latin);
            Assert.Equal(2, again.GetChapters(Latin).Chapters.Count);
            var unchanged = await again.DownloadChapters(Latin);
            Assert.Empty(unchanged.Chapters);
            Assert.Empty(unchanged.DownloadRecords);
        }

        [Fact]
        public async Task DownloadingAndDeletingChapters()
        {
            await using var server = await TestData.StartServer();
            using var phone = TestData.StartPhone();
            var service = new CurriculaService(Latin);
            // The local chapters are read first, as in the test above, before the server is asked.
            service.GetChapters(Latin);
            var chapters = (await service.DownloadChapters(Latin)).Chapters;

            foreach (var chapter in chapters)
            {
                // Each chapter is downloaded once with false, and the returned record must mark it
                // as downloaded.
                var record = await service.Download(chapter, false);
                Assert.True(chapter.IsDownloaded(record));
            }

            var folder1 = DataStorage.GetChapter(TestData.Chapter1);
            var folder2 = DataStorage.GetChapter(TestData.Chapter2);
            // Chapter 1 has files under reading, listening and speaking. Chapter 2 has flashcards
            // but no speaking folder.
            foreach (var part in new[] { "reading", "listening", "speaking" })
            {
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(folder1, part), "*", SearchOption.AllDirectories));
            }
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(folder2, "flashcards"), "*", SearchOption.AllDirectories));
            Assert.False(Directory.Exists(Path.Combine(folder2, "speaking")));

            // a second download replaces the record
            await service.Download(chapters[0], true);
            var records = new SharedRepository().GetDownloadRecords(Latin.Id);
            // There are two records, one per chapter, not three: the second download of chapter 1
            // replaced its record.
            Assert.Equal(2, records.Count);

            // Deleting chapter 2 removes both its folder and its download record.
            service.Delete(chapters[1]);
            Assert.False(Directory.Exists(folder2));
            Assert.Null(new SharedRepository().GetDownloadRecord(TestData.Chapter2));

            // a chapter with no reading row is deleted all the same
            service.Delete(chapters[1]);
            // Deleting chapter 2 a second time and deleting a chapter with a random Id must not
            // throw, and chapter 1's record must survive both.
            service.Delete(new Chapter { Id = Guid.NewGuid(), CurriculumId = Latin.Id });
            Assert.NotNull(new SharedRepository().GetDownloadRecord(TestData.Chapter1));
        }

        [Fact]
        public async Task AnUnknownCourseGivesTheServersMessage()
        {
            await using var server = await TestData.StartServer();
            var unknown = new Guid("00000000-0000-4000-8000-0000000000ff");

            // The server rejects a course id it does not know, and its message, which contains
            // that id, reaches the exception.
            var error = await Assert.ThrowsAsync<Exception>(() => new BridaVan.Quarivan.Curricula.Servers.CurriculaServer().GetChapters(unknown));
            Assert.Contains(unknown.ToString(), error.Message);
        }
    }
}
