/*
 * A failed answer's text and its question, posted to the server.
 */
using System;

namespace BridaVan.Quarivan.Speaking.Tests.Models
{
    public class Wrong
    {
        public Guid QuestionId { get; set; }
        public string Text { get; set; }
    }
}
