using BridaVan.Quarivan.FlashCards.Models;
using BridaVan.Quarivan.Shared.Device;
using BridaVan.Quarivan.Shared.Messaging;
using Plugin.AudioRecorder;
using Xamarin.Forms;

namespace BridaVan.Quarivan.FlashCards.Device
{
    /// <summary>
    /// Records the learner's answer to one flash card and replays the last capture.
    /// </summary>
    internal class DeviceRecorder
    {
        #region Properties

        private readonly ISecondaryAudioPlayer _player;

        private readonly AudioRecorderService _recorder;

        private readonly MediaMessaging _mediaMessaging;
        private FlashCard _flashCard;
        private string _filePath;

        public bool IsRecording => _recorder.IsRecording;

        #endregion Properties

        #region Constructors

        public DeviceRecorder(IDeviceRecorderClient client, ISimpleAudioPlayerClient simpleAudioPlayerClient)
        {
            _mediaMessaging = new MediaMessaging();

            _player = DependencyService.Get<ISecondaryAudioPlayer>(DependencyFetchTarget.NewInstance);
            _player.SetClient(simpleAudioPlayerClient);
            // Recording stops on silence or after two minutes, whichever comes first.
            _recorder = new AudioRecorderService
            {
                StopRecordingOnSilence = true,
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = System.TimeSpan.FromMinutes(2)
            };

            // Only the latest capture path is kept; each new recording overwrites it.
            _recorder.AudioInputReceived += (sender, filepath) =>
            {
                _filePath = filepath;
                client?.OnRecordingCaptured();
            };
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// A recording counts only for the card last passed to Record, and only once a capture
        /// has arrived.
        /// </summary>
        public bool RecordingExists(FlashCard flashCard)
        {
            if (_flashCard != flashCard)
            {
                return false;
            }

            return !string.IsNullOrWhiteSpace(_filePath);
        }

        public void Play()
        {
            _player.Play(_filePath);
        }

        public void Stop()
        {
            _recorder.StopRecording(true);
        }

        /// <summary>
        /// Clearing the card makes RecordingExists false even though the previous file path is
        /// still held. A replay in progress stops too.
        /// </summary>
        public void Abort()
        {
            _flashCard = null;
            _recorder.StopRecording(false);
            StopReplay();
        }

        /// <summary>
        /// Stops a replay still running, so that its end can't complete a new round.
        /// </summary>
        public void StopReplay()
        {
            _player.Pause();
        }

        /// <summary>
        /// Media messaging is notified before recording starts.
        /// </summary>
        public void Record(FlashCard flashCard)
        {
            _mediaMessaging.OnWillRecord();
            _flashCard = flashCard;
            _recorder.StartRecording();
        }

        #endregion Methods
    }
}
