/*
 * Lesson row stored in SQLite and indexed by chapter. File is the local audio file name and is
 * also used to build download URIs. Status is ignored by SQLite and never persisted.
 */
using System;
using BridaVan.Quarivan.Speaking.Lessons.Enums;
using SQLite;

namespace BridaVan.Quarivan.Speaking.Lessons.Models
{
    public class Lesson
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        
        [Indexed]
        public Guid ChapterId { get; set; }
        
        public int Index { get; set; }
        
        public  string File { get; set; }
        
        public string Pronunciator { get; set; }
        
        public bool IsActive { get; set; }
        
        public DateTime Modified { get; set; }
        
        [Ignore]
        public LessonStatus Status { get; set; }
    }
}
