/*
 * Wraps either a Lesson or a Test for the lesson list. It keeps the source object in Item, with
 * Type telling which one it is, and copies the Index. It also derives a LessonItemIcon, which
 * LessonCellViewModel turns into colors and an icon glyph.
 */
using BridaVan.Quarivan.Client.Phone.Speaking.Lessons.Enums;
using BridaVan.Quarivan.Speaking.Lessons.Enums;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using BridaVan.Quarivan.Speaking.Tests.Models;

namespace BridaVan.Quarivan.Client.Phone.Speaking.Lessons.ViewModels
{
    public class LessonItem
    {
        /// <summary>
        /// Typed as object, so callers must check Type before casting to Lesson or Test.
        /// </summary>
        public object Item { get; set; }

        public LessonItemType Type { get; set; }

        public LessonItemIcon Icon { get; set; }

        public int Index { get; set; }

        public LessonItem(Lesson lesson)
        {
            Item = lesson;

            Type = LessonItemType.Lesson;

            Index = lesson.Index;

            // Any status other than Opened or Bookmarked, including values added later, shows as
            // Closed.
            switch (lesson.Status)
            {
                case LessonStatus.Opened:
                    Icon = LessonItemIcon.Opened;
                    break;
                case LessonStatus.Bookmarked:
                    Icon = LessonItemIcon.Bookmarked;
                    break;
                default:
                    Icon = LessonItemIcon.Closed;
                    break;
            }
        }

        public LessonItem(Test test)
        {
            Item = test;

            Type = LessonItemType.Test;

            Index = test.Index;

            // Every test gets this icon regardless of its data; LessonCellViewModel draws it
            // through its fallback branch.
            Icon = LessonItemIcon.Flask;
        }
    }
}
