/*
 * Maps each supported pair of target language and language of instruction to a fixed curriculum id
 * and title in one static table. The constructor finds a row by language pair. GetCourse finds a
 * row by id and builds the course through that constructor, so both paths give the same Id and
 * Title for a pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BridaVan.Quarivan.Shared.Enums;

namespace BridaVan.Quarivan.Shared.Models
{
    /// <summary>
    /// A target language taught in a language of instruction. The Id is the server's curriculum id.
    /// </summary>
    public class Course
    {
        #region Properties

        /// <summary>
        /// Seven rows. Each language pair and each id appears once, so a lookup either way finds at
        /// most one row. Titles are written in the language of instruction.
        /// </summary>
        private static readonly List<(TargetLanguage TargetLanguage, TaughtIn TaughtIn, Guid Id, string Title)> Courses =
            new List<(TargetLanguage, TaughtIn, Guid, string)>
            {
                (TargetLanguage.Latin, TaughtIn.English, new Guid("6a0d1c3e-1b7a-4c55-9d2e-0c1f5e7a1001"), "Latin"),
                (TargetLanguage.French, TaughtIn.English, new Guid("6a0d1c3e-1b7a-4c55-9d2e-0c1f5e7a1002"), "French"),
                (TargetLanguage.Italian, TaughtIn.English, new Guid("6a0d1c3e-1b7a-4c55-9d2e-0c1f5e7a1003"), "Italian"),
                (TargetLanguage.Latin, TaughtIn.Spanish, new Guid("6a0d1c3e-1b7a-4c55-9d2e-0c1f5e7a2001"), "Latín"),
                (TargetLanguage.French, TaughtIn.Spanish, new Guid("6a0d1c3e-1b7a-4c55-9d2e-0c1f5e7a2002"), "Francés"),
                (TargetLanguage.Italian, TaughtIn.Spanish, new Guid("6a0d1c3e-1b7a-4c55-9d2e-0c1f5e7a2003"), "Italiano"),
                (TargetLanguage.English, TaughtIn.Spanish, new Guid("6a0d1c3e-1b7a-4c55-9d2e-0c1f5e7a2004"), "Inglés"),
            };

        public Guid Id { get; }

        public string Title { get; }

        public TargetLanguage TargetLanguage { get; }

        public TaughtIn TaughtIn { get; }

        #endregion Properties

        #region Constructors

        public Course(TargetLanguage targetLanguage, TaughtIn taughtIn)
        {
            // First throws InvalidOperationException for a pair with no row, such as English
            // taught in English.
            var course = Courses.First(x => x.TargetLanguage == targetLanguage && x.TaughtIn == taughtIn);

            TargetLanguage = targetLanguage;
            TaughtIn = taughtIn;
            Id = course.Id;
            Title = course.Title;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The course of a curriculum id, or null when no course has it.
        /// </summary>
        public static Course GetCourse(Guid id)
        {
            // An unknown id leaves the sequence empty, so FirstOrDefault returns null and the
            // constructor is never called.
            return Courses.Where(x => x.Id == id)
                .Select(x => new Course(x.TargetLanguage, x.TaughtIn))
                .FirstOrDefault();
        }

        #endregion Methods
    }
}
