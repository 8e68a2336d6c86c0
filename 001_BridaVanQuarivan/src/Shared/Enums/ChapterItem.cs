/*
 * Names a chapter component: speaking, reading, listening or writing, or not set.
 */
namespace BridaVan.Quarivan.Shared.Enums
{
    public enum ChapterItem
    {
        NotSet,

        Speaking,

        Reading,

        Listening,

        Writing
    }
}
