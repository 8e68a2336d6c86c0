/*
 * SQLite row for a learner's result, keyed by SentenceId, so there is one row per sentence.
 */
using System;
using SQLite;
using BridaVan.Quarivan.Listening.Enums;

namespace BridaVan.Quarivan.Listening.Models
{
    public class Translation
    {
        [PrimaryKey]
        public Guid SentenceId { get; set; }
        public Guid ChapterId { get; set; }
        public TranslationStatus Status { get; set; }


    }
}
