/*
 * SQLite row for a downloaded chapter, keyed by Id; File names its audio, and Version becomes part
 * of its local folder.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace BridaVan.Quarivan.Reading.Models
{
    public class ReadingChapter
    {
        [PrimaryKeyAttribute]
        public Guid Id { get; set; }

        public string PronounceWordsIn { get; set; }

        public string File { get; set; }

        public bool IsActive { get; set; }

        public int Version { get; set; }

        public string Author { get; set; }
    }
}
