/*
 * Timed phrase of a lesson's audio, stored in SQLite. Its four offsets are positions in the lesson
 * audio: StartsAt and EndsAt bound the phrase, and AsksAt and ReplaysAt bound the speaking window.
 * Words is not persisted.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace BridaVan.Quarivan.Speaking.Lessons.Models
{
    public class Phrase
    {
        [PrimaryKey]
        public Guid Id { get; set; } 
        
        [Indexed]
        public Guid ChapterId { get; set; }
        
        public Guid LessonId { get; set; }

        public string Text { get; set; }
        
        public TimeSpan StartsAt { get; set; }

        public TimeSpan AsksAt { get; set; }
        
        public TimeSpan ReplaysAt { get; set; }

        public TimeSpan EndsAt { get; set; }

        [Ignore]
        public IEnumerable<Word> Words { get; set; }
    }
}
