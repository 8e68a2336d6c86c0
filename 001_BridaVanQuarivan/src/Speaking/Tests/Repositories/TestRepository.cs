/*
 * Stores tests, questions, accepted answers and translations in four separate SQLite files in the
 * app data directory, each connection opened on first use with its table created then. The
 * constructor touches all four so they open up front, swallowing only an exception whose message
 * is exactly "database is locked". Each list Save replaces a chapter's rows: it deletes every
 * stored row with that chapter id, then inserts or replaces each given item, and on a locked
 * database sleeps 100 ms and starts again from the delete. The Get methods filter by chapter or
 * test id and return an empty list while the database is locked.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Chapters.Repositories;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using BridaVan.Quarivan.Speaking.Tests.Models;

namespace BridaVan.Quarivan.Speaking.Tests.Repositories
{
    public class TestRepository : ChapterRepository
    {
        #region Instance
        /// <summary>
        /// Cached answer connection; the DBAnswer getter opens the file and creates the Answer
        /// table on first access, and every later access reuses it.
        /// </summary>
        private SQLiteConnection _dbAnswer;
        private SQLiteConnection DBAnswer
        {
            get
            {
                if (_dbAnswer != null)
                {
                    return _dbAnswer;
                }
                var file = Path.Combine(FileSystem.AppDataDirectory, "Speaking-Test-Answer.db");
                // The second argument asks sqlite-net to store DateTime values as ticks.
                _dbAnswer = new SQLiteConnection(file, true);
                // CreateTable creates the table only when missing and otherwise adds new columns,
                // so an existing file keeps its rows.
                _dbAnswer.CreateTable<Answer>();
                return _dbAnswer;
            }
        }

        /// <summary>
        /// Cached question connection, opened like the answer connection.
        /// </summary>
        private SQLiteConnection _dbQuestion;
        private SQLiteConnection DBQuestion
        {
            get
            {
                if (_dbQuestion != null)
                {
                    return _dbQuestion;
                }
                var file = Path.Combine(FileSystem.AppDataDirectory, "Speaking-Test-Question.db");
                _dbQuestion = new SQLiteConnection(file, true);
                _dbQuestion.CreateTable<Question>();
                return _dbQuestion;
            }
        }

        /// <summary>
        /// Cached test connection, opened like the answer connection.
        /// </summary>
        private SQLiteConnection _dbTest;
        private SQLiteConnection DBTest
        {
            get
            {
                if (_dbTest != null)
                {
                    return _dbTest;
                }
                var file = Path.Combine(FileSystem.AppDataDirectory, $"Speaking-Test.db");
                _dbTest = new SQLiteConnection(file, true);
                _dbTest.CreateTable<Test>();
                return _dbTest;
            }
        }

        /// <summary>
        /// Cached translation connection, opened like the answer connection.
        /// </summary>
        private SQLiteConnection _dbTranslation;
        private SQLiteConnection DBTranslation
        {
            get
            {
                if (_dbTranslation != null)
                {
                    return _dbTranslation;
                }
                var file = Path.Combine(FileSystem.AppDataDirectory, $"Speaking-Test-Translation.db");
                _dbTranslation = new SQLiteConnection(file, true);
                _dbTranslation.CreateTable<Translation>();
                return _dbTranslation;
            }
        }
        #endregion
        /// <summary>
        /// Each open is tried on its own, so a locked file does not stop the other three from
        /// opening; any other exception leaves the constructor.
        /// </summary>
        public TestRepository()
        {
            try
            {
                _ = DBAnswer;
            }
            catch (Exception ex)
            {
                // The match is on the exact message text, so a lock error worded differently is
                // rethrown.
                if (ex.Message != "database is locked")
                {
                    throw;
                }                
            }

            try
            {
                _ = DBQuestion;
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                {
                    throw;
                }
            }

            try
            {
                _ = DBTest;
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                {
                    throw;
                }
            }

            try
            {
                _ = DBTranslation;
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Replaces the chapter's stored answers: rows with this chapter id are deleted, then each
        /// answer is inserted or replaced by Id. An empty list just clears the chapter.
        /// </summary>
        public void Save(Guid chapterId, List<Answer> answers)
        {
            try
            {
                DeleteAnswers(chapterId);
                foreach (var answer in answers)
                {
                    DBAnswer.InsertOrReplace(answer);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                {
                    throw;
                }
                // On a lock, wait 100 ms and rerun the whole save, delete included, so rows
                // written before the lock are removed and written again.
                Thread.Sleep(100);
                Save(chapterId, answers);
            }
        }

        private void DeleteAnswers(Guid chapterId)
        {
            // ToList reads every matching row before the loop starts deleting from the same table.
            var answers = DBAnswer.Table<Answer>().Where(x => x.ChapterId == chapterId).ToList();
            foreach (var answer in answers)
            {
                DBAnswer.Delete(answer);
            }
        }

        /// <summary>
        /// Same replace-by-chapter steps and lock handling as the answer overload, for questions.
        /// </summary>
        public void Save(Guid chapterId, List<Question> questions)
        {
            try
            {
                DeleteQuestions(chapterId);
                foreach (var question in questions)
                {
                    DBQuestion.InsertOrReplace(question);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                {
                    throw;
                }
                Thread.Sleep(100);
                Save(chapterId, questions);
            }
        }

        private void DeleteQuestions(Guid chapterId)
        {
            var questions = DBQuestion.Table<Question>().Where(x => x.ChapterId == chapterId).ToList();
            foreach (var question in questions)
            {
                DBQuestion.Delete(question);
            }
        }

        /// <summary>
        /// Same replace-by-chapter steps and lock handling as the answer overload, for tests.
        /// </summary>
        public void Save(Guid chapterId, List<Test> tests)
        {
            try
            {
                DeleteTests(chapterId);
                foreach (var test in tests)
                {
                    DBTest.InsertOrReplace(test);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                {
                    throw;
                }
                Thread.Sleep(100);
                Save(chapterId, tests);
            }
        }

        private void DeleteTests(Guid chapterId)
        {
            var tests = DBTest.Table<Test>().Where(x => x.ChapterId == chapterId).ToList();
            foreach (var test in tests)
            {
                DBTest.Delete(test);
            }
        }

        /// <summary>
        /// Returns the chapter's stored tests, or an empty list while locked; TestsService.GetTests
        /// treats an empty result as nothing stored and asks the server.
        /// </summary>
        public List<Test> GetTests(SpeakingChapter chapter)
        {
            try
            {
                return DBTest.Table<Test>().Where(x => x.ChapterId == chapter.Id).ToList();
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                {
                    throw;
                }
                return new List<Test>();
            }
        }

        /// <summary>
        /// Selects by TestId; an empty list on a lock makes OnLoad fall back to the server.
        /// </summary>
        public List<Question> GetQuestions(Guid testId)
        {
            try
            {
                return DBQuestion.Table<Question>().Where(x => x.TestId == testId).ToList();
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                {
                    throw;
                }
                return new List<Question>();
            }
        }

        /// <summary>
        /// Selects a test's accepted answers by TestId, or an empty list while locked.
        /// </summary>
        public List<Answer> GetAnswers(Guid testId)
        {
            try
            {
                return DBAnswer.Table<Answer>().Where(x => x.TestId == testId).ToList();
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                {
                    throw;
                }
                return new List<Answer>();
            }
        }

        /// <summary>
        /// Selects a test's saved results by TestId, or an empty list while locked.
        /// </summary>
        public List<Translation> GetTranslations(Guid testId)
        {
            try
            {
                return DBTranslation.Table<Translation>().Where(x => x.TestId == testId).ToList();
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                {
                    throw;
                }
                return new List<Translation>();
            }
        }

        /// <summary>
        /// No lock handling here, unlike the list saves: any exception reaches the caller.
        /// </summary>
        public void Save(Translation translation)
        {
            DBTranslation.InsertOrReplace(translation);
        }

        /// <summary>
        /// Reads through GetTranslations, so a locked read yields no rows and deletes nothing; an
        /// exception from Delete reaches the caller.
        /// </summary>
        public void DeleteTranslations(Guid testId)
        {
            var translations = GetTranslations(testId);
            foreach (var translation in translations)
            {
                DBTranslation.Delete(translation);
            }
        }
    }
}
