/*
 * Marks a lesson item as a lesson (0) or a test (1).
 */
namespace BridaVan.Quarivan.Client.Phone.Speaking.Lessons.Enums
{
    public enum LessonItemType
    {
        Lesson,
        Test,
    }
}
