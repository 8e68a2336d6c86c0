/*
 * SQLite row for a chapter's audio; Version selects its storage folder.
 */
using System;
using SQLite;

namespace BridaVan.Quarivan.Listening.Models
{
    public class ListeningChapter
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string File { get; set; }
        public int Version { get; set; }
    }
}
