/*
 * Stores downloaded reading data on the device in five SQLite files under the app data folder, one
 * per table. Each connection is opened lazily by its property, which also creates the table, and
 * is then kept for the life of the repository. Chapter, word and illustration calls treat the
 * exact SQLite message "database is locked" specially. Saves and Delete sleep 100 ms and try again
 * without limit, while reads give up and return null or an empty list. Word override and story
 * settings calls have no such handling, so their exceptions reach the caller.
 */
using BridaVan.Quarivan.Reading.Models;
using BridaVan.Quarivan.Shared.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;

namespace BridaVan.Quarivan.Reading.Repositories
{
    public class ReadingRepository
    {
        private SQLiteConnection _dbChapter;
        private SQLiteConnection _dbWord;
        private SQLiteConnection _dbPicture;
        private SQLiteConnection _dbWordOverride;
        private SQLiteConnection _dbStorySettings;

        private SQLiteConnection DBChapter
        {
            get
            {
                // The field is set as soon as the connection opens, before CreateTable; if opening
                // itself throws, it stays null and the next access tries again.
                if (_dbChapter != null) return _dbChapter;

                string dbPath = Path.Combine(FileSystem.AppDataDirectory, "Reading-Chapter.db");

                _dbChapter = new SQLiteConnection(dbPath);
                _dbChapter.CreateTable<ReadingChapter>();

                return _dbChapter;
            }
        }

        private SQLiteConnection DBWord
        {
            get
            {
                if (_dbWord != null) return _dbWord;

                string dbPath = Path.Combine(FileSystem.AppDataDirectory, "Reading-Word.db");

                _dbWord = new SQLiteConnection(dbPath);
                _dbWord.CreateTable<Word>();

                return _dbWord;
            }
        }

        private SQLiteConnection DBPicture
        {
            get
            {
                if (_dbPicture != null) return _dbPicture;

                string dbPath = Path.Combine(FileSystem.AppDataDirectory, "Reading-Illustration.db");

                _dbPicture = new SQLiteConnection(dbPath);
                _dbPicture.CreateTable<Illustration>();

                return _dbPicture;
            }
        }

        private SQLiteConnection DBWordOverride
        {
            get
            {
                if (_dbWordOverride != null) return _dbWordOverride;

                string dbPath = Path.Combine(FileSystem.AppDataDirectory, "Reading-Word-Override.db");

                _dbWordOverride = new SQLiteConnection(dbPath);
                _dbWordOverride.CreateTable<WordOverride>();

                return _dbWordOverride;
            }
        }

        private SQLiteConnection DBStorySettings
        {
            get
            {
                if (_dbStorySettings != null) return _dbStorySettings;

                string dbPath = Path.Combine(FileSystem.AppDataDirectory, "Reading-Story-Settings.db");

                _dbStorySettings = new SQLiteConnection(dbPath);
                _dbStorySettings.CreateTable<StorySettings>();

                return _dbStorySettings;
            }
        }

        public ReadingRepository()
        {
            // Opens four of the five connections up front; a locked file is skipped and opened on
            // first use instead, while any other error fails construction. The word override
            // connection opens only when first used.
            try { _ = DBChapter; }
            catch (Exception ex) { if (ex.Message != "database is locked") throw; }
            try { _ = DBWord; }
            catch (Exception ex) { if (ex.Message != "database is locked") throw; }
            try { _ = DBPicture; }
            catch (Exception ex) { if (ex.Message != "database is locked") throw; }
            try { _ = DBStorySettings; }
            catch (Exception ex) { if (ex.Message != "database is locked") throw; }
        }        

        public void Save(ReadingChapter readingChapter)
        {
            try { DBChapter.InsertOrReplace(readingChapter); }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked") throw;

                // Retries by recursion after a fixed pause; a lock that never clears keeps the
                // thread here.
                Thread.Sleep(100);

                Save(readingChapter);
            }
        }

        public void Save(Chapter chapter, List<Word> words)
        {
            // Delete-then-insert replaces the chapter's word set, and a retry starts again from
            // the delete, so rows inserted before the lock are removed and written anew. Words are
            // inserted as given; their ChapterId is not checked against chapter.
            try
            {
                // Read here, not through GetWords, so a lock on the lookup is retried too.
                foreach (var item in DBWord.Table<Word>().Where(x => x.ChapterId == chapter.Id).ToList())
                    DBWord.Delete(item);

                foreach (var item in words)
                    DBWord.InsertOrReplace(item);
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked") throw;

                Thread.Sleep(100);

                Save(chapter, words);
            }
        }

        public void Save(Chapter chapter, List<Illustration> pictures)
        {
            // Same replace-and-retry scheme for the chapter's illustrations.
            try
            {
                foreach (var item in DBPicture.Table<Illustration>().Where(x => x.ChapterId == chapter.Id).ToList())
                    DBPicture.Delete(item);

                foreach (var item in pictures)
                    DBPicture.InsertOrReplace(item);
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked") throw;

                Thread.Sleep(100);

                Save(chapter, pictures);
            }
        }

        /// <summary>
        /// Replaces the chapter's overrides without lock handling; the old set comes from
        /// GetWordOverrides.
        /// </summary>
        internal void Save(Chapter chapter, List<WordOverride> wordOverrides)
        {
            foreach (var item in GetWordOverrides(chapter.Id))
                DBWordOverride.Delete(item);

            foreach (var item in wordOverrides)
                DBWordOverride.InsertOrReplace(item);
        }

        internal void Save(StorySettings storySettings)
        {
            // Insert or replace on the ChapterId key keeps one row per chapter.
            DBStorySettings.InsertOrReplace(storySettings);
        }
                

        internal List<WordOverride> GetWordOverrides(Guid chapterId)
        {
            return DBWordOverride.Table<WordOverride>().Where(x => x.ChapterId == chapterId).ToList();
        }

        public ReadingChapter GetReadingChapter(Guid chapterId)
        {
            // A lock gives null, the same as an absent chapter; DeviceStoryPlayer then keeps the
            // record it already had.
            try { return DBChapter.Table<ReadingChapter>().FirstOrDefault(x => x.Id == chapterId); }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked") throw;
                return null;
            }

        }

        public List<Word> GetWords(Guid chapterId)
        {
            // On a lock an empty list comes back, which cannot be told apart from a chapter with
            // no words.
            try { return DBWord.Table<Word>().Where(x => x.ChapterId == chapterId).ToList(); }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked") throw;
                return new List<Word>();
            }
        }

        public List<Illustration> GetPictures(Guid chapterId)
        {
            try { return DBPicture.Table<Illustration>().Where(x => x.ChapterId == chapterId).ToList(); }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked") throw;
                return new List<Illustration>();
            }
        }

        public StorySettings GetStorySettings(Guid chapterId)
        {
            StorySettings settings = DBStorySettings.Table<StorySettings>().FirstOrDefault(x => x.ChapterId == chapterId);

            // Missing settings give a new object with ShadowMultiplier 0, which is not saved.
            if (settings == null) return new StorySettings() { ChapterId = chapterId, ShadowMultiplier = 0 };

            return settings;
        }

        /// <summary>
        /// A chapter never downloaded is a no-op; a lock on the read or the delete retries every
        /// 100 ms without limit.
        /// </summary>
        public void Delete(Chapter chapter)
        {
            try
            {
                var readingChapter = DBChapter.Table<ReadingChapter>().FirstOrDefault(x => x.Id == chapter.Id);
                if (readingChapter == null)
                {
                    return;
                }

                // Only the chapter row is removed; the chapter's words, illustrations and
                // overrides stay in their own files.
                DBChapter.Delete(readingChapter);
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked") throw;

                Thread.Sleep(100);

                Delete(chapter);
            }
        }
    }
}
