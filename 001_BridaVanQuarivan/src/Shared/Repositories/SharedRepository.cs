/*
 * Stores download records and the settings row through two SQLite connections, one file each,
 * which the constructor tries to open at once. Every method goes through a connection property, so
 * a connection left unopened by a locked database is opened on the next call, and once open it is
 * reused for the life of the instance. Records are keyed by chapter, so saving a record replaces
 * that chapter's earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BridaVan.Quarivan.Shared.Models;
using SQLite;
using Xamarin.Essentials;

namespace BridaVan.Quarivan.Shared.Repositories
{
    /// <summary>
    /// Keeps download records and user settings each in its own SQLite file under the app data
    /// directory.
    /// </summary>
    public class SharedRepository : ISharedRepository
    {
        #region Properties

        private SQLiteConnection _dbDownloadRecord;
        private SQLiteConnection _dbUserSettings;

        /// <summary>
        /// Opens the file and creates the table on first use; CreateTable leaves an existing table
        /// and its rows in place, so reopening keeps stored data.
        /// </summary>
        private SQLiteConnection DBDownloadRecord
        {
            get
            {
                if (_dbDownloadRecord != null)
                {
                    return _dbDownloadRecord;
                }

                var path = System.IO.Path.Combine(FileSystem.AppDataDirectory, "Shared-DownloadRecord.db");
                _dbDownloadRecord = new SQLiteConnection(path);
                _dbDownloadRecord.CreateTable<DownloadRecord>();
                return _dbDownloadRecord;
            }
        }

        private SQLiteConnection DBUserSettings
        {
            get
            {
                if (_dbUserSettings != null)
                {
                    return _dbUserSettings;
                }

                var path = System.IO.Path.Combine(FileSystem.AppDataDirectory, "Shared-UserSettings.db");
                _dbUserSettings = new SQLiteConnection(path);
                _dbUserSettings.CreateTable<UserSettings>();
                return _dbUserSettings;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Opens both databases right away; a "database is locked" error is ignored and the open
        /// is retried on the next access.
        /// </summary>
        public SharedRepository()
        {
            // Both opens share one try, so a lock on the download database also skips the settings
            // open; each is then opened on first use.
            try
            {
                _ = DBDownloadRecord;
                _ = DBUserSettings;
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

        public List<DownloadRecord> GetDownloadRecords(Guid curriculumId)
        {
            // Filters on the indexed CurriculumId and gives an empty list, not null, when the
            // course has no records.
            return DBDownloadRecord.Table<DownloadRecord>().Where(x => x.CurriculumId == curriculumId).ToList();
        }

        public void Save(DownloadRecord downloadRecord)
        {
            DBDownloadRecord.InsertOrReplace(downloadRecord);
        }

        public DownloadRecord GetDownloadRecord(Guid chapterId)
        {
            // Find by primary key gives null when the chapter has no record, which Delete accepts.
            return DBDownloadRecord.Find<DownloadRecord>(chapterId);
        }

        public UserSettings GetUserSettings()
        {
            // Null until settings are first saved; Id defaults to 1, so every save replaces that
            // one row and FirstOrDefault finds it.
            return DBUserSettings.Table<UserSettings>().FirstOrDefault();
        }

        public void Save(UserSettings userSettings)
        {
            DBUserSettings.InsertOrReplace(userSettings);
        }

        /// <summary>
        /// Nothing to delete when the chapter has no record.
        /// </summary>
        public void Delete(DownloadRecord downloadRecord)
        {
            if (downloadRecord == null)
            {
                return;
            }

            DBDownloadRecord.Delete(downloadRecord);
        }

        #endregion Methods
    }
}
