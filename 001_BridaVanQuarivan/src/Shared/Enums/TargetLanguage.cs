/*
 * Target languages Latin, French, English and Italian. Latin is the default value 0.
 */
namespace BridaVan.Quarivan.Shared.Enums
{
    public enum TargetLanguage
    {
        Latin,
        French,
        English,
        Italian
    }

}
