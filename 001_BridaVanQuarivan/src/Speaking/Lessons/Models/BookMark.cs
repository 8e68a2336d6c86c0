/*
 * Stores, for each course, the lesson to resume from: one row per course.
 */
using System;
using SQLite;

namespace BridaVan.Quarivan.Speaking.Lessons.Models
{
    public class BookMark
    {
        [PrimaryKey]
        public Guid CourseID { get; set; }
        public Guid LessonID { get; set; }
    }
}
