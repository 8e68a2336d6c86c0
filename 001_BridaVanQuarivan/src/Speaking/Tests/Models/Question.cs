/*
 * A question's place in the test audio: playback starts at StartsAt, pauses at StopsAt for the
 * spoken answer, and a failed question ends at EndsAt.
 */
using SQLite;
using System;
using BridaVan.Quarivan.Speaking.Tests.Enums;

namespace BridaVan.Quarivan.Speaking.Tests.Models
{
    public class Question
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public Guid ChapterId { get; set; }

        public Guid TestId { get; set; }

        public string Text { get; set; }

        public TimeSpan StartsAt { get; set; }

        public TimeSpan StopsAt { get; set; }

        public TimeSpan EndsAt { get; set; }

        /// <summary>
        /// Kept out of SQLite; OnLoad restores it from saved translations.
        /// </summary>
        [Ignore]
        public QuestionStatus Status { get; set; }
    }
}
