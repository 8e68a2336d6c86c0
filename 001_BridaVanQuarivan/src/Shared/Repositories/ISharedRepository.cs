/*
 * Storage for download records, read per curriculum or per chapter and saved or deleted one at a
 * time, and for the user settings object.
 */
using BridaVan.Quarivan.Shared.Models;
using System;
using System.Collections.Generic;

namespace BridaVan.Quarivan.Shared.Repositories
{
    public interface ISharedRepository
    {
        List<DownloadRecord> GetDownloadRecords(Guid curriculumId);

        void Save(DownloadRecord downloadRecord);

        DownloadRecord GetDownloadRecord(Guid chapterId);

        UserSettings GetUserSettings();

        void Save(UserSettings userSettings);

        void Delete(DownloadRecord downloadRecord);
    }
}
