/*
 * Callback a reading story player client gets when the story ends.
 */
namespace BridaVan.Quarivan.Reading.Device
{
    public interface IDeviceStoryPlayerClient
    {
        void StoryEnded();
    }
}
