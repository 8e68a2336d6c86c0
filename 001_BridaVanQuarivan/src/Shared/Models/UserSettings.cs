using System;
using BridaVan.Quarivan.Shared.Enums;
using SQLite;

namespace BridaVan.Quarivan.Shared.Models
{
    /// <summary>
    /// The learner's settings; a single row, so every save replaces it.
    /// </summary>
    public class UserSettings
    {
        #region Properties

        [PrimaryKey]
        public int Id { get; set; } = 1;

        public TaughtIn TaughtIn { get; set; }

        public Guid LastEnglishCourseId { get; set; }

        public Guid LastSpanishCourseId { get; set; }

        public double ReadingFontSize { get; set; } = 0.16;

        public DateTime RatedAppDateTime { get; set; }

        public bool IsFlashCardsMute { get; set; }

        #endregion Properties
    }
}
