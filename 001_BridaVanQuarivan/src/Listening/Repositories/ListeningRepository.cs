/*
 * Stores listening data in three separate SQLite files under the app data directory, each holding
 * one table. The properties open each connection lazily and create its table on first use, and the
 * constructor touches all three up front. Errors whose message is "database is locked" are handled
 * by hand: reads return null or an empty list, and chapter and sentence writes sleep 100 ms and
 * call themselves again. The translation methods have no such handling, so every error from them
 * propagates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BridaVan.Quarivan.Listening.Models;
using BridaVan.Quarivan.Listening.Servers.Responses;
using BridaVan.Quarivan.Shared.Repositories;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Listening.Repositories
{
    class ListeningRepository
    {
        /// <summary>
        /// These are cached per instance, so each new repository opens its own connections.
        /// </summary>
        SQLiteConnection _dbChapter;
        SQLiteConnection _dbSentence;
        SQLiteConnection _dbTranslation;

        private SQLiteConnection DBChapter
        {
            get
            {
                // For a connection, default is null, so the file is opened only on the first
                // access.
                if (_dbChapter != default)
                    return _dbChapter;

                var dbPath = Path.Combine(FileSystem.AppDataDirectory, "Listening-Chapter.db");

                _dbChapter = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true);

                // from nuget package sqlite
                CreateFlags createFlags = default;

                // Default flags create the table with plain column mapping when it is missing.
                _dbChapter.CreateTable<ListeningChapter>(createFlags);
                return _dbChapter;
            }
        }

        private SQLiteConnection DBSentence
        {
            get
            {
                if (_dbSentence != default)
                    return _dbSentence;

                var dbPath = Path.Combine(FileSystem.AppDataDirectory, "Listening-Sentence.db");

                _dbSentence = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true);

                // from nuget package sqlite
                CreateFlags createFlags = default;

                _dbSentence.CreateTable<Sentence>(createFlags);
                return _dbSentence;
            }
        }

        private SQLiteConnection DBTranslation
        {
            get
            {
                if (_dbTranslation != default)
                    return _dbTranslation;

                var dbPath = Path.Combine(FileSystem.AppDataDirectory, "Listening-Translation.db");

                _dbTranslation = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true);

                // from nuget package sqlite
                CreateFlags createFlags = default;

                _dbTranslation.CreateTable<Translation>(createFlags);
                return _dbTranslation;
            }
        }

        /// <summary>
        /// A lock during warm-up is swallowed here, and the property is read again on the next call
        /// that needs it.
        /// </summary>
        public ListeningRepository()
        {
            try
            {
                _ = DBChapter;
            }
            catch (Exception ex)
            {
                // Every other failure propagates out of the constructor.
                if (ex.Message != "database is locked")
                    throw;
            }
            try
            {
                _ = DBSentence;
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                    throw;
            }

            try
            {
                _ = DBTranslation;
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                    throw;
            }
        }

        public ListeningChapter GetListeningChapter(Guid chapterId)
        {
            try
            {
                // Id is the primary key, so at most one row matches.
                return DBChapter.Table<ListeningChapter>().FirstOrDefault(x => x.Id == chapterId);
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                    throw;
                // A lock reads the same as a missing row.
                return null;
            }
        }

        public void Save(ListeningChapter chapter)
        {
            try
            {
                // This replaces by Id, so saving a newer version overwrites the older row.
                DBChapter.InsertOrReplace(chapter);
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                    throw;
                // The write repeats after each 100 ms pause until it gets through.
                System.Threading.Thread.Sleep(100);// wait some time for db to unlock
                Save(chapter);
            }
        }

        public List<Sentence> GetSentences(Guid chapterId)
        {
            try
            {
                return DBSentence.Table<Sentence>().Where(x => x.ChapterId == chapterId).ToList();
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                    throw;
                // A lock yields an empty list, which ListeningService treats like missing
                // sentences and refetches from the server.
                return new List<Sentence>();
            }

        }

        public void Save(Guid chapterId, List<Sentence> sentences)
        {
            try
            {
                // Deleting first keeps sentences dropped from a newer version from lingering. No
                // transaction wraps this, so a retry after a lock deletes again and reinserts the
                // whole list.
                DeleteSentences(chapterId);
                foreach (var sentence in sentences)
                {
                    DBSentence.InsertOrReplace(sentence);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                    throw;
                System.Threading.Thread.Sleep(100);// wait some time for db to unlock
                Save(chapterId, sentences);
            }
        }

        private void DeleteSentences(Guid chapterId)
        {
            // A lock here is not caught locally and reaches the catch in Save.
            var sentences = DBSentence.Table<Sentence>().Where(x => x.ChapterId == chapterId).ToList();
            foreach (var sentence in sentences)
            {
                DBSentence.Delete(sentence);
            }
        }

        public void Save(Translation translation)
        {
            // Keyed on SentenceId, so a new answer replaces the sentence's earlier status.
            DBTranslation.InsertOrReplace(translation);
        }

        public List<Translation> GetTranslations(Guid chapterId)
        {
            return DBTranslation.Table<Translation>().Where(x => x.ChapterId == chapterId).ToList();
        }

        public void DeleteTranslations(Guid chapterId)
        {
            // Rows are loaded and then deleted one at a time.
            var translations = GetTranslations(chapterId);
            foreach (var translation in translations)
            {
                DBTranslation.Delete(translation);
            }
        }

        public void Delete(ListeningChapter listeningChapter)
        {
            try
            {
                // Only the chapter row goes; sentences and translations stay in their own
                // databases.
                DBChapter.Delete(listeningChapter);
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                    throw;
                System.Threading.Thread.Sleep(100);// wait some time for db to unlock
                Delete(listeningChapter);
            }
        }
    }
}
