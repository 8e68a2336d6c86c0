using System;
using System.Threading;
using BridaVan.Quarivan.Speaking.Chapters.Models;

namespace BridaVan.Quarivan.Speaking.Chapters.Repositories
{
    /// <summary>
    /// Keeps the speaking chapter rows in their own SQLite file under the app data directory. The
    /// lesson and test repositories build on it, so each can tell which chapter version is stored.
    /// </summary>
    public class ChapterRepository
    {
        private SQLite.SQLiteConnection _dbChapter;

        /// <summary>
        /// Opens the chapter database on first use and creates its table; later calls reuse the
        /// same connection.
        /// </summary>
        private SQLite.SQLiteConnection DBChapter
        {
            get
            {
                if (_dbChapter != null)
                {
                    return _dbChapter;
                }

                var path = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Speaking-Chapter.db");
                var db = new SQLite.SQLiteConnection(path);
                db.CreateTable<SpeakingChapter>();
                _dbChapter = db;
                return _dbChapter;
            }
        }

        /// <summary>
        /// A "database is locked" error is ignored here, so the connection stays null and the next
        /// use of its property tries to open it again.
        /// </summary>
        public ChapterRepository()
        {
            try
            {
                var _ = DBChapter;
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
        /// Never null: a chapter not stored, or a locked database, gives the chapter with Version
        /// 0, so a download asks for everything and the players stream.
        /// </summary>
        public SpeakingChapter GetSpeakingChapter(Guid chapterId)
        {
            try
            {
                var speakingChapter = DBChapter.Find<SpeakingChapter>(chapterId);
                if (speakingChapter != null)
                {
                    return speakingChapter;
                }
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }

            return new SpeakingChapter
            {
                Id = chapterId,
                Version = 0
            };
        }

        /// <summary>
        /// Saving the chapter row stores its version, which marks the download as done.
        /// </summary>
        public void Save(SpeakingChapter speakingChapter)
        {
            try
            {
                DBChapter.InsertOrReplace(speakingChapter);
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }

                Thread.Sleep(100);
                Save(speakingChapter);
            }
        }

        /// <summary>
        /// Removes the chapter row; a chapter that was never stored is no error.
        /// </summary>
        public void Delete(SpeakingChapter speakingChapter)
        {
            try
            {
                DBChapter.Delete<SpeakingChapter>(speakingChapter.Id);
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }

                Thread.Sleep(100);
                Delete(speakingChapter);
            }
        }
    }
}
