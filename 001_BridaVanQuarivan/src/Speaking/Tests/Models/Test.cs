/*
 * One test of a chapter, stored in SQLite with ChapterId indexed so GetTests can read a chapter's
 * tests.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace BridaVan.Quarivan.Speaking.Tests.Models
{
    public class Test
    {        
        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public Guid ChapterId { get; set; }

        public int Index { get; set; }

        public string File { get; set; }

        public string Pronunciator { get; set; }
    }
}
