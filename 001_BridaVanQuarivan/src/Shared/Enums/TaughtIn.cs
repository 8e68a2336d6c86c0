/*
 * Language a course is taught in. English is the default value 0.
 */
namespace BridaVan.Quarivan.Shared.Enums
{
    public enum TaughtIn
    {
        English,
        Spanish
    }
}
