/*
 * SQLite row for one timed sentence of a chapter's audio; StartsAt and EndsAt bound its span, and
 * Status holds the learner's result.
 */
using System;
using SQLite;
using BridaVan.Quarivan.Listening.Enums;

namespace BridaVan.Quarivan.Listening.Models
{
    public class Sentence
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        public Guid ChapterId { get; set; }
        public string Text { get; set; }
        public string Speaker { get; set; }

        public string Answer { get; set; }

        public TimeSpan StartsAt { get; set; }
        public TimeSpan EndsAt { get; set; }
        public TranslationStatus Status { get; set; }
    }
}
