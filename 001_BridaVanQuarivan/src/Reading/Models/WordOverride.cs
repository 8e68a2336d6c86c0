/*
 * SQLite row holding a start and end span for a chapter, replaced per chapter by the repository.
 */
using SQLite;
using System;

namespace BridaVan.Quarivan.Reading.Models
{
    public class WordOverride
    {
        [PrimaryKeyAttribute]
        public Guid Id { get; set; }

        public Guid ChapterId { get; set; }

        public TimeSpan StartsAt { get; set; }
        public TimeSpan EndsAt { get; set; }
    }
}
