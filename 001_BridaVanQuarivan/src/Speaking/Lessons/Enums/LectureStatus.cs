/*
 * Lecture phase: teaching, waiting on an answer, listening to it or replaying it, or not set.
 */
namespace BridaVan.Quarivan.Speaking.Lessons.Enums
{
    public enum LectureStatus
    {
        NotSet,

        IsTeaching,

        IsWaitingOnAnswer,

        IsListeningToAnswer,

        IsReplayingAnswer
    }
}
