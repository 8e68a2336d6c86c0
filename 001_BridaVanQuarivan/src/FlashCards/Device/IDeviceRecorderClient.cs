/*
 * Callback a flashcard recorder client gets once a recording is captured.
 */
using Plugin.AudioRecorder;

namespace BridaVan.Quarivan.FlashCards.Device
{
    internal interface IDeviceRecorderClient
    {
        #region Methods

        void OnRecordingCaptured();

        #endregion Methods
    }
}
