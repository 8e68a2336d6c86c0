/*
 * Callbacks a flashcard player client gets when a media item fails or a card finishes playing.
 */
using MediaManager;
using MediaManager.Library;
using MediaManager.Player;

namespace BridaVan.Quarivan.FlashCards.Device
{
    public interface IDevicePlayerClient
    {
        #region Methods

        void MediaItemFailed();

        void OnFinishedPlayingFlashCard();

        #endregion Methods
    }
}
