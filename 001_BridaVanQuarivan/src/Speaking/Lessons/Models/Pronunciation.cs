/*
 * Timed span in the lesson audio; DevicePlayer reports the pronunciator as speaking whenever
 * Position lies between StartsAt and EndsAt inclusive.
 */
using System;
using SQLite;

namespace BridaVan.Quarivan.Speaking.Lessons.Models
{
    public class Pronunciation
    {
        [PrimaryKey]
        public Guid Id { get; set; } 
        
        [Indexed]
        public Guid ChapterId { get; set; }
        
        public Guid LessonId { get; set; }

        public string Text { get; set; }
        
        public TimeSpan StartsAt { get; set; }
        
        public TimeSpan EndsAt { get; set; }
    }
}
