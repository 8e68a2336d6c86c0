/*
 * Plain holder for one snapshot of lesson playback: buffering, the current phrase and its words,
 * status, speaker, and whether forwarding is allowed.
 */
using System.Collections.Generic;
using BridaVan.Quarivan.Speaking.Lessons.Enums;

namespace BridaVan.Quarivan.Speaking.Lessons.Models
{
    public class OnTeachResponse
    {
        public bool IsBuffering { get; set; }
        
        public Phrase CurrentPhrase { get; set; }

        public List<Word> Words { get; set; }

        public LectureStatus Status { get; set; }

        public Speaker Speaker { get; set; }

        public bool CanForward { get; set; }
    }
}
