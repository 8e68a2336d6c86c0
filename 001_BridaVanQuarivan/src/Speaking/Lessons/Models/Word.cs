/*
 * One word of a phrase, stored in SQLite with its Native and Target text; the repository deletes
 * words by ChapterId and reads them by LessonId.
 */
using System;
using SQLite;

namespace BridaVan.Quarivan.Speaking.Lessons.Models
{
    public class Word
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        
        [Indexed]
        public Guid ChapterId { get; set; }        
        
        public Guid LessonId { get; set; }
        
        public Guid PhraseId { get; set; }

        public int Index { get; set; }
        
        public string Native { get; set; }
        
        public string Target { get; set; }
    }
}
