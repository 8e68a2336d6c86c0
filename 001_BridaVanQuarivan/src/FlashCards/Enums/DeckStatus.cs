/*
 * State of a deck: not set, bookmarked or opened.
 */
namespace BridaVan.Quarivan.FlashCards.Enums
{
    public enum DeckStatus
    {
        NotSet,

        Bookmarked,

        Opened
    }
}
