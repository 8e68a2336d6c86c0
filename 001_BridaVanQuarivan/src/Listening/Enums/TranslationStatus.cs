/*
 * Outcome of a listening translation: not set, passed or failed.
 */
namespace BridaVan.Quarivan.Listening.Enums
{
    public enum TranslationStatus
    {
        NotSet,
        Passed,
        Failed
    }
}
