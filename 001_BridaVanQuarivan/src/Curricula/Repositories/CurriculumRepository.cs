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

        private bool _isExecuting;
        private SQLiteConnection _dbChapter;
       
        /// <summary>
        /// Opens the database on first use and creates the Chapter table if it is missing.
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
        /// Touching DBChapter opens the database right away; a "database is locked" error is
        /// ignored and the open is retried on the next access.
        /// </summary>
        public CurriculumRepository()
        {
            try
            {
                var dbs = new List<SQLiteConnection>
                {
                    DBChapter
                };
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
            // Waits for the other operation to finish. The flag is a plain bool, so two threads
            // can both pass the check together.
            while (_isExecuting)
            {
                Thread.Sleep(100);
            }

            _isExecuting = true;

            var stories = DBChapter.Table<Chapter>().Where(x => x.CurriculumId == course.Id);

            _isExecuting = false;

            // The query runs here, after the flag is cleared.
            return stories.ToList();
        }

        public void Save(List<Chapter> chapters)
        {
            while (_isExecuting)
            {
                Thread.Sleep(100);
            }

            _isExecuting = true;

            // InsertOrReplace keys on the primary key, so chapters saved again are overwritten;
            // chapters missing from the list stay in the table.
            foreach (var chapter in chapters)
            {
                DBChapter.InsertOrReplace(chapter);
            }

            _isExecuting = false;
        }

        #endregion Methods
    }
}
