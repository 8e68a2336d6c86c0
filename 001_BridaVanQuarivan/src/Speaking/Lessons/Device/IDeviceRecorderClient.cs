/*
 * Callback a lesson recorder client gets once a recording is captured.
 */
using Plugin.AudioRecorder;

namespace BridaVan.Quarivan.Speaking.Lessons.Device
{
    internal interface IDeviceRecorderClient
    {
        #region Methods

        void OnRecordingCaptured();

        #endregion Methods
    }
}
