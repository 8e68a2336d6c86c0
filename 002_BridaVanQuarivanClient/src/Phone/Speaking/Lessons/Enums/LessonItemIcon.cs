/*
 * Lists lesson item icons: NotSet is 0, Opened is fixed at 2, then Closed is 3, Bookmarked 4 and
 * Flask 5.
 */
namespace BridaVan.Quarivan.Client.Phone.Speaking.Lessons.Enums
{
    public enum LessonItemIcon
    {
        NotSet,
        Opened = 2,
        Closed,
        Bookmarked,
        Flask,
    }
}
