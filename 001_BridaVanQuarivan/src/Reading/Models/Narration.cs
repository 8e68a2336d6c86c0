/*
 * Plain state of narration playback and its span; it holds no logic.
 */
using System;

namespace BridaVan.Quarivan.Reading.Models
{
    public class Narration
    {
        public bool IsBuffering { get; set; }
        public bool IsPlaying { get; set; }
        public bool IsShadowing { get; set; }

        public TimeSpan StartsAt { get; set; }
        public TimeSpan EndsAt { get; set; }
    }
}
