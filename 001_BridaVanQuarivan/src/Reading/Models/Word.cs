/*
 * SQLite row for one word of a chapter, with its place given by paragraph and index and its span
 * in the chapter audio.
 */
using SQLite;
using System;

namespace BridaVan.Quarivan.Reading.Models
{
    public class Word
    {
        [PrimaryKeyAttribute]
        public Guid Id { get; set; }

        [IndexedAttribute]
        public Guid ChapterId { get; set; }

        public int Paragraph { get; set; }
        public int Index { get; set; }
        public string Target { get; set; }
        public string Native { get; set; }
        public TimeSpan StartsAt { get; set; }
        public TimeSpan EndsAt { get; set; }


        public Word() { }

        /// <summary>
        /// Copies each of the eight properties; the string references are shared.
        /// </summary>
        public Word(Word word)
        {
            Id = word.Id;
            ChapterId = word.ChapterId;
            Paragraph = word.Paragraph;
            Index = word.Index;
            Target = word.Target;
            Native = word.Native;
            StartsAt = word.StartsAt;
            EndsAt = word.EndsAt;
        }
    }
}
