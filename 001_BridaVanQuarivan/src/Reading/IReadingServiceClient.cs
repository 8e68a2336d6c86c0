/*
 * Reading service callbacks: the inherited story end, plus notice that a chapter finished
 * downloading.
 */
using BridaVan.Quarivan.Reading.Device;
using BridaVan.Quarivan.Shared.Models;

namespace BridaVan.Quarivan.Reading
{
    public interface IReadingServiceClient : IDeviceStoryPlayerClient
    {
        void OnDidDownload(Chapter chapter);
    }

}
