using System;
using SQLite;

namespace BridaVan.Quarivan.Shared.Models
{
    /// <summary>
    /// A chapter of a course's curriculum; the flags tell which components it has.
    /// </summary>
    public class Chapter
    {
        #region Properties

        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public Guid CurriculumId { get; set; }

        public int Index { get; set; }

        public string Title { get; set; }

        public DateTime Modified { get; set; }

        public bool Reading { get; set; }

        public bool Listening { get; set; }

        public bool Speaking { get; set; }

        public bool FlashCards { get; set; }

        public bool Writing { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// True when a record exists and holds every component this chapter has.
        /// </summary>
        public bool IsDownloaded(DownloadRecord downloadRecord)
        {
            if (downloadRecord == null)
            {
                return false;
            }

            return (!Reading || downloadRecord.Reading)
                && (!Speaking || downloadRecord.Speaking)
                && (!Listening || downloadRecord.Listening)
                && (!FlashCards || downloadRecord.FlashCards);
        }

        #endregion Methods
    }
}
