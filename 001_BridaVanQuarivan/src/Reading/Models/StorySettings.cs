/*
 * Per-chapter settings row; the repository supplies ShadowMultiplier 0 when none is saved.
 */
using SQLite;
using System;

namespace BridaVan.Quarivan.Reading.Models
{
    public class StorySettings
    {
        [PrimaryKeyAttribute]
        public Guid ChapterId { get; set; }

        public double ShadowMultiplier { get; set; }
    }
}
