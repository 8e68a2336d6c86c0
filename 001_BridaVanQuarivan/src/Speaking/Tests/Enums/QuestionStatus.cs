/*
 * Question state: not set, attempting, passed or failed.
 */
namespace BridaVan.Quarivan.Speaking.Tests.Enums
{
    public enum QuestionStatus
    {
        NotSet,

        Attempting,

        Passed,

        Failed
    }
}
