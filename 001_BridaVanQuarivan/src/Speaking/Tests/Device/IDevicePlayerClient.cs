/*
 * Callback a speaking test player client gets when a media item fails.
 */
using MediaManager;
using MediaManager.Library;
using MediaManager.Player;

namespace BridaVan.Quarivan.Speaking.Tests.Device
{
    public interface IDevicePlayerClient
    {
        #region Methods

        void MediaItemFailed();

        #endregion Methods
    }
}
