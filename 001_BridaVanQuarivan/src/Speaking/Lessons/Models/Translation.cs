/*
 * Persists a question's status, keyed by question, together with its test.
 */
using System;
using BridaVan.Quarivan.Speaking.Tests.Enums;
using SQLite;

namespace BridaVan.Quarivan.Speaking.Lessons.Models
{
    public class Translation
    {
        [PrimaryKey]
        public Guid QuestionId { get; set; }
        
        public Guid TestId { get; set; }

        public QuestionStatus Status { get; set; }
    }
}
