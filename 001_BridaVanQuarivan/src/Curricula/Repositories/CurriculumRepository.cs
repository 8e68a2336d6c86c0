/*
 * Stores chapters in a SQLite file in the app data directory, opened lazily through DBChapter,
 * which creates the Chapter table on first use. GetChapters and Save take turns on a spin flag, so
 * one repository instance never runs both at once. This matters because CurriculaService saves
 * from a background thread while other calls may read.
 */
using BridaVan.Quarivan.Curricula.Device;
using BridaVan.Quarivan.Shared.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;

namespace BridaVan.Quarivan.Curricula.Repositories
{
    public class CurriculumRepository : ICurriculumRepository
    {
        #region Properties

        /// <summary>
        /// 0 when free, 1 while GetChapters or Save runs on this instance.
        /// </summary>
        private int _isExecuting;
        private SQLiteConnection _dbChapter;
       
        /// <summary>
        /// Opens the connection and creates the Chapter table on first access, then reuses that
        /// connection for later calls.
        /// </summary>
        private SQLiteConnection DBChapter
        {
            get
            {
                if (_dbChapter != null)
                {
                    return _dbChapter;
                }

                var path = System.IO.Path.Combine(FileSystem.AppDataDirectory, "Curriculum-Chapter.db");

                _dbChapter = new SQLiteConnection(path);
                _dbChapter.CreateTable<Chapter>();

                return _dbChapter;
            }
        }
       

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Opens the database at construction. A failure whose message is exactly database is
        /// locked is swallowed; if that failure came from opening the connection, the next
        /// DBChapter access tries again. Any other failure is rethrown.
        /// </summary>
        public CurriculumRepository()
        {
            try
            {
                _ = DBChapter;
            }
            catch (Exception ex)
            {
                if (ex.Message != "database is locked")
                {
                    throw;
                }
            }
        }

        #endregion Constructors

        #region Methods

        public List<Chapter> GetChapters(Course course)
        {
            // Waits for the other operation to finish. The flag is checked and set in one step, so
            // only one thread passes at a time.
            while (Interlocked.Exchange(ref _isExecuting, 1) == 1)
            {
                Thread.Sleep(100);
            }

            try
            {
                // The query runs here, before the flag is cleared.
                return DBChapter.Table<Chapter>().Where(x => x.CurriculumId == course.Id).ToList();
            }
            finally
            {
                // Cleared in finally, so a failed query still lets waiting callers through.
                _isExecuting = 0;
            }
        }

        public void Save(List<Chapter> chapters)
        {
            while (Interlocked.Exchange(ref _isExecuting, 1) == 1)
            {
                Thread.Sleep(100);
            }

            try
            {
                // InsertOrReplace keys on the primary key, so chapters saved again are overwritten;
                // a course's chapters missing from the list are removed.
                foreach (var chapter in chapters)
                {
                    DBChapter.InsertOrReplace(chapter);
                }

                // Example: curriculum X holds chapters A, B and C; saving A and C overwrites both
                // and deletes B. An empty list deletes nothing.
                var ids = chapters.Select(x => x.Id).ToList();
                foreach (var curriculumId in chapters.Select(x => x.CurriculumId).Distinct())
                {
                    DBChapter.Table<Chapter>().Delete(x => x.CurriculumId == curriculumId && !ids.Contains(x.Id));
                }
            }
            finally
            {
                _isExecuting = 0;
            }
        }

        #endregion Methods
    }
}
