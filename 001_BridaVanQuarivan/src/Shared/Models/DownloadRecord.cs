/*
 * A SQLite row, keyed by chapter and indexed by curriculum, whose four flags record which of the
 * chapter's components are stored on the device.
 */
using System;
using SQLite;

namespace BridaVan.Quarivan.Shared.Models
{
    /// <summary>
    /// Which components of a chapter are on the device; one record a chapter.
    /// </summary>
    public class DownloadRecord
    {
        #region Properties

        [PrimaryKey]
        public Guid ChapterId { get; set; }

        /// <summary>
        /// Indexed because the shared repository looks records up by curriculum.
        /// </summary>
        [Indexed]
        public Guid CurriculumId { get; set; }

        public bool Reading { get; set; }

        public bool Speaking { get; set; }

        public bool Listening { get; set; }

        public bool FlashCards { get; set; }

        #endregion Properties

        #region Constructors

        public DownloadRecord()
        {
        }

        /// <summary>
        /// The flags start false, so a new record marks nothing as stored until the caller sets
        /// them.
        /// </summary>
        public DownloadRecord(Course course, Chapter chapter)
        {
            ChapterId = chapter.Id;
            CurriculumId = course.Id;
        }

        #endregion Constructors
    }
}
