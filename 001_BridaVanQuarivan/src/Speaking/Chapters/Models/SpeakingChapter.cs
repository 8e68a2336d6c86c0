using System;
using SQLite;

namespace BridaVan.Quarivan.Speaking.Chapters.Models
{
    /// <summary>
    /// One row per downloaded chapter; Version records which server version of lessons, tests and
    /// audio is stored, and names the local audio folder. Version 0 means not downloaded.
    /// </summary>
    public class SpeakingChapter
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public int Version { get; set; }
    }
}
