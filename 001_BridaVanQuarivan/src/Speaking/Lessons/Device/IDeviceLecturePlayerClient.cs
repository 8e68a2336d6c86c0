/*
 * Callbacks a lecture player client gets when a lecture ends or a media item fails.
 */
namespace BridaVan.Quarivan.Speaking.Lessons.Device
{
    public interface IDeviceLecturePlayerClient
    {
        void LectureEnded();

        void MediaItemFailed();
    }
}
