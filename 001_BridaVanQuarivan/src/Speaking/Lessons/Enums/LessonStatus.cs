/*
 * State of a lesson: not set, opened or bookmarked.
 */
namespace BridaVan.Quarivan.Speaking.Lessons.Enums
{
    public enum LessonStatus
    {
        NotSet,

        Opened,

        Bookmarked
    }
}
