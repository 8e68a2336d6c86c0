/*
 * Persists a speaking chapter's lessons, phrases, pronunciations and words, plus per-course
 * bookmarks, each in its own SQLite file under the app data directory. Each connection opens
 * lazily on first access and is kept afterwards, and the constructor touches all five so the
 * tables exist up front. Chapter saves replace rows wholesale, deleting by ChapterId and then
 * inserting, and start over after 100 ms when SQLite reports the database as locked. Reads return
 * an empty list on that error instead of waiting. Other errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Chapters.Repositories;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using BridaVan.Quarivan.Shared.Models;

namespace BridaVan.Quarivan.Speaking.Lessons.Repositories
{
    public class LessonRepository : ChapterRepository
    {
        private SQLite.SQLiteConnection _dbLesson;
        private SQLite.SQLiteConnection _dbPhrase;
        private SQLite.SQLiteConnection _dbPronunciation;
        private SQLite.SQLiteConnection _dbWord;
        private SQLite.SQLiteConnection _dbBookMark;

        /// <summary>
        /// Opens the lesson database on first use and creates the Lesson table if it is missing;
        /// the other four properties follow the same pattern with their own file and table. If the
        /// open or CreateTable throws, the field stays null, so the next access tries again.
        /// </summary>
        private SQLite.SQLiteConnection DBLesson
        {
            get
            {
                if (_dbLesson != null)
                {
                    return _dbLesson;
                }
                
                var path = System.IO.Path.Combine(
                    Xamarin.Essentials.FileSystem.AppDataDirectory, "Speaking-Lesson.db");
                var db = new SQLite.SQLiteConnection(path);
                db.CreateTable<Lesson>();
                _dbLesson = db;
                return _dbLesson;
            }
        }
        
        private SQLite.SQLiteConnection DBPhrase {
            get
            {
                if (_dbPhrase != null)
                {
                    return _dbPhrase;
                }
                var path = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Speaking-Phrase.db");
                var db = new SQLite.SQLiteConnection(path);
                db.CreateTable<Phrase>();
                _dbPhrase = db;
                return _dbPhrase;
            }
        }

        private SQLite.SQLiteConnection DBPronunciation
        {
            get
            {
                if (_dbPronunciation != null)
                {
                    return _dbPronunciation;
                }
                var path = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Speaking-Pronunciation.db");
                var db = new SQLite.SQLiteConnection(path);
                db.CreateTable<Pronunciation>();
                _dbPronunciation = db;
                return _dbPronunciation;
            }
        }
        
        private SQLite.SQLiteConnection DBWord {
            get
            {
                if (_dbWord != null)
                {
                    return _dbWord;
                }
                
                var path = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Speaking-Word.db");
                var db = new SQLite.SQLiteConnection(path);
                db.CreateTable<Word>();
                _dbWord = db;
                return _dbWord;
            }
        }
        
        private SQLite.SQLiteConnection DBBookMark {
            get
            {
                if (_dbBookMark != null)
                {
                    return _dbBookMark;
                }
                var path = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Speaking-BookMark.db");
                var db = new SQLite.SQLiteConnection(path);
                db.CreateTable<BookMark>();
                _dbBookMark = db;
                return _dbBookMark;
            }
        }

        public LessonRepository()
        {
            try
            {
                // The discarded read only forces the connection open. A lock error here is
                // swallowed and leaves the field null for a later attempt, while any other error
                // ends construction.
                var _ = DBLesson;
            }
            catch (Exception e)
            {
                // Matches the message exactly, whereas the reads below use Contains, so a lock
                // message with extra text is rethrown here but tolerated there.
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }

            try
            {
                // Same for the remaining databases; each is attempted even if an earlier one hit a
                // lock.
                var _ = DBPhrase;
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }
            
            try
            {
                var _ = DBPronunciation;
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }

            try
            {
                var _ = DBWord;
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }
            
            try
            {
                var _ = DBBookMark;
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes and then inserts the chapter's lessons outside a transaction. On a lock error
        /// the whole operation restarts, delete included, so rows inserted before the lock are
        /// removed and written again. The retries have no count limit, and each one adds a stack
        /// frame.
        /// </summary>
        public void Save(Guid chapterId, List<Lesson> lessons)
        {
            try
            {
                DeleteLessons(chapterId);
                foreach (var lesson in lessons)
                {
                    // InsertOrReplace keys on Id, so a lesson already stored under another chapter
                    // is overwritten rather than duplicated.
                    DBLesson.InsertOrReplace(lesson);
                }
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
                
                // Blocks the calling thread during each 100 ms wait.
                Thread.Sleep(100);
                Save(chapterId, lessons);
            }
        }

        private void DeleteLessons(Guid chapterId)
        {
            // Materialised with ToList before deleting, so rows are not removed from the table
            // while it is still being enumerated; each Delete removes one row by primary key.
            var deleteLessons = DBLesson.Table<Lesson>().Where(x => x.ChapterId == chapterId).ToList();
            foreach (var deleteLesson in deleteLessons)
            {
                DBLesson.Delete(deleteLesson);
            }
        }

        /// <summary>
        /// The List element type picks the overload; this one applies the same delete-then-insert
        /// and lock handling to phrases.
        /// </summary>
        public void Save(Guid chapterId, List<Phrase> phrases)
        {
            try
            {
                DeletePhrases(chapterId);
                foreach (var phrase in phrases)
                {
                    DBPhrase.InsertOrReplace(phrase);
                }
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
                Thread.Sleep(100);
                Save(chapterId, phrases);
            }
        }

        private void DeletePhrases(Guid chapterId)
        {
            var deletePhrases = DBPhrase.Table<Phrase>().Where(x => x.ChapterId == chapterId).ToList();
            foreach (var deletePhrase in deletePhrases)
            {
                DBPhrase.Delete(deletePhrase);
            }
        }
        
        public List<Phrase> GetPhrases(Lesson lesson)
        {
            try
            {
                // Reads by LessonId, whereas saves and deletes work by ChapterId.
                return DBPhrase.Table<Phrase>().Where(x => x.LessonId == lesson.Id).ToList();
            }
            catch (Exception e)
            {
                // A lock error yields an empty list, which looks the same as a lesson with no
                // phrases.
                if (!e.Message.Contains("database is locked"))
                {
                    throw;
                }
            }

            return new List<Phrase>();
        }
        
        public void Save(Guid chapterId, List<Pronunciation> pronunciations)
        {
            // Empty input returns before deleting, so saving no pronunciations keeps the chapter's
            // existing rows; the other Save overloads clear the chapter even when given an empty
            // list.
            if (!pronunciations.Any())
            {
                return;
            }
            
            try
            {
                DeletePronunciations(chapterId);
                foreach (var pronunciation in pronunciations)
                {
                    DBPronunciation.InsertOrReplace(pronunciation);
                }
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
                Thread.Sleep(100);
                Save(chapterId, pronunciations);
            }
        }

        private void DeletePronunciations(Guid chapterId)
        {
            var deletePronunciations = DBPronunciation.Table<Pronunciation>().Where(x => x.ChapterId == chapterId).ToList();
            foreach (var deletePronunciation in deletePronunciations)
            {
                DBPronunciation.Delete(deletePronunciation);
            }
        }
        
        /// <summary>
        /// Same replace pattern for words; an empty list clears the chapter's words.
        /// </summary>
        public void Save(Guid chapterId, List<Word> words)
        {
            try
            {
                DeleteWords(chapterId);
                foreach (var word in words)
                {
                    DBWord.InsertOrReplace(word);
                }
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
                
                Thread.Sleep(100);
                Save(chapterId, words);
            }
        }

        private void DeleteWords(Guid chapterId)
        {
            var deleteWords = DBWord.Table<Word>().Where(x => x.ChapterId == chapterId).ToList();
            foreach (var deleteWord in deleteWords)
            {
                DBWord.Delete(deleteWord);
            }
        }
        
        public List<Word> GetWords(Lesson lesson)
        {
            try
            {
                // Same lock handling as GetPhrases.
                return DBWord.Table<Word>().Where(x => x.LessonId == lesson.Id).ToList();
            }
            catch (Exception e)
            {
                if (!e.Message.Contains("database is locked"))
                {
                    throw;
                }
            }

            return new List<Word>();
        }

        /// <summary>
        /// Starts from an empty list so that a lock error returns no lessons instead of throwing.
        /// No ordering is applied, so a caller that needs Index order must sort.
        /// </summary>
        public List<Lesson> GetLessons(SpeakingChapter chapter)
        {
            var lessons = new List<Lesson>();
            try
            {
                lessons = DBLesson.Table<Lesson>().Where(x => x.ChapterId == chapter.Id).ToList();
            }
            catch (Exception e)
            {
                if (!e.Message.Contains("database is locked"))
                {
                    throw;
                }
            }

            return

                lessons;
        }

        /// <summary>
        /// CourseID is the primary key, so saving replaces the course's previous bookmark. Unlike
        /// the chapter saves, a lock error here reaches the caller.
        /// </summary>
        public void Save(Course course, Lesson lesson)
        {
            var bookmark = new BookMark()
            {
                CourseID = course.Id,
                LessonID = lesson.Id
            };
            DBBookMark.InsertOrReplace(bookmark);
        }

        /// <summary>
        /// Returns null when the course has no bookmark.
        /// </summary>
        public BookMark GetBookMark(Course course)
        {
            return DBBookMark.Table<BookMark>().FirstOrDefault(x => x.CourseID == course.Id);
        }

        /// <summary>
        /// Same lock handling as GetPhrases.
        /// </summary>
        public List<Pronunciation> GetPronunciations(Lesson lesson)
        {
            try
            {
                return DBPronunciation.Table<Pronunciation>().Where(x => x.LessonId == lesson.Id).ToList();
            }
            catch (Exception e)
            {
                if (!e.Message.Contains("database is locked"))
                {
                    throw;
                }
            }

            return new List<Pronunciation>();
        }
    }
}
