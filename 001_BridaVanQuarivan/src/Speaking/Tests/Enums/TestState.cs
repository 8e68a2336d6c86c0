/*
 * Test phase: teaching, waiting on an answer, listening to it, correcting the student, or not set.
 */
namespace BridaVan.Quarivan.Speaking.Tests.Enums
{
    public enum TestState
    {
        NotSet,

        IsTeaching,

        IsWaitingOnAnswer,
            
        IsListeningToAnswer,

        IsCorrectingStudent
    }
}
