/*
 * Records a learner's spoken answer for one phrase and replays it through a secondary player.
 * Record clears the previous capture and starts the recorder, which stops by itself on silence or
 * after two minutes. Its AudioInputReceived handler then stores the file path and tells the
 * client. RecordingExists ties a capture to the phrase it was made for, and Abort or OnEnd forget
 * that phrase so the capture stops counting.
 */
using BridaVan.Quarivan.Shared.Device;
using BridaVan.Quarivan.Shared.Messaging;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using Plugin.AudioRecorder;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Speaking.Lessons.Device
{
    internal class DeviceRecorder 
    {
        private readonly ISecondaryAudioPlayer _player;

        private readonly AudioRecorderService _recorder;

        private readonly MediaMessaging _mediaMessaging;
        private Phrase _phrase;
        private string _filePath;
        
        public bool IsReplayingAnswer => _player.IsPlaying;
        public bool IsRecording => _recorder.IsRecording;

        public DeviceRecorder(IDeviceRecorderClient client, ISimpleAudioPlayerClient simpleAudioPlayerClient, Speaking.Chapters.Models.SpeakingChapter chapter)
        {
            _mediaMessaging = new MediaMessaging();
            
            _player = DependencyService.Get<ISecondaryAudioPlayer>(DependencyFetchTarget.NewInstance);
            _player.SetClient(simpleAudioPlayerClient);
            _recorder = new AudioRecorderService
            {
                StopRecordingOnSilence = true,
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = System.TimeSpan.FromMinutes(2)
            };

            // The path is stored before the client is notified, so the client can call
            // RecordingExists or Play from within this callback.
            _recorder.AudioInputReceived += (sender, filepath) =>
            {
                _filePath = filepath;
                client?.OnRecordingCaptured();
            };
        }

        /// <summary>
        /// Compares references: a capture counts only for the same Phrase instance passed to
        /// Record, and only after a non-blank path has arrived.
        /// </summary>
        public bool RecordingExists(Phrase phrase)
        {
            if(_phrase != phrase)
            {
                return false;
            }

            return !string.IsNullOrWhiteSpace(_filePath);
        }

        public void Play()
        {
            _player.Play(_filePath);
        }
        
        /// <summary>
        /// Passes true to StopRecording where Abort passes false.
        /// </summary>
        public void Stop()
        {
            _recorder.StopRecording(true);
        }
        
        public void Abort()
        {
            // With the phrase cleared, a capture that still arrives fails RecordingExists for
            // every non-null phrase.
            _phrase = null;
            _recorder.StopRecording(false);
        }

        /// <summary>
        /// Drops any recording and stops a replay, when the lesson is left.
        /// </summary>
        public void OnEnd()
        {
            Abort();
            _player.Pause();
        }

        /// <summary>
        /// Media messaging is notified before recording starts. The previous capture is dropped,
        /// so it never counts for the new phrase.
        /// </summary>
        public void Record(Phrase phrase)
        {
            _mediaMessaging.OnWillRecord();
            _phrase = phrase;
            _filePath = null;
            _recorder.StartRecording();
        }
    }
}
