/*
 * Who is speaking: the teacher, the pronunciator or the student.
 */
namespace BridaVan.Quarivan.Speaking.Lessons.Enums
{
    public enum Speaker
    {
        Teacher,

        Pronunciator,

        student
    }
}
