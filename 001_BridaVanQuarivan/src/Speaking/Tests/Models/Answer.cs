/*
 * One accepted answer text for a question, stored in SQLite and read back by test or deleted by
 * chapter.
 */
using SQLite;
using System;

namespace BridaVan.Quarivan.Speaking.Tests.Models
{
    public class Answer
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public Guid ChapterId { get; set; }

        public Guid QuestionId { get; set; }

        public Guid TestId { get; set; }

        public string Text { get; set; }
    }
}
