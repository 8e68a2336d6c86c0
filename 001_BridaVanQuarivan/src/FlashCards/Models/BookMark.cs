using System;
using SQLite;

namespace BridaVan.Quarivan.FlashCards.Models
{
    public class BookMark
    {
        #region Properties

        /// <summary>
        /// The course is the key, so a course holds at most one bookmarked deck.
        /// </summary>
        [PrimaryKey]
        public Guid CourseID { get; set; }

        public Guid DeckId { get; set; }

        #endregion Properties
    }
}
