// Stand-in for the Plugin.AudioRecorder package (the phone's microphone). This machine has no
// microphone, so the recorder hears only silence: StartRecording writes a real WAV file (16 kHz,
// 16-bit mono PCM, all silent) as long as the recording lasted. The recording stops on
// StopRecording, after TotalAudioTimeout when StopRecordingAfterTimeout is set, or, with
// StopRecordingOnSilence, after 2 s, since all it hears is silence. AudioInputReceived then gives
// the file's path, on a background thread as on the device.

using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        const int SampleRate = 16000;
        static readonly TimeSpan SilenceTimeout = TimeSpan.FromSeconds(2);

        readonly object _lock = new object();
        readonly string _filePath = Path.Combine(Path.GetTempPath(), $"recording-{Guid.NewGuid():N}.wav");
        Recording _recording;

        public bool StopRecordingOnSilence { get; set; }

        public bool StopRecordingAfterTimeout { get; set; }

        public TimeSpan TotalAudioTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public bool IsRecording
        {
            get { lock (_lock) return _recording != null; }
        }

        /// <summary>
        /// Gives the path of the finished recording.
        /// </summary>
        public event EventHandler<string> AudioInputReceived;

        /// <summary>
        /// Starts recording; the task ends with the file's path when the recording stops, or with
        /// null when it is stopped without processing. A call while recording changes nothing.
        /// </summary>
        public Task<string> StartRecording()
        {
            Recording recording;
            lock (_lock)
            {
                if (_recording != null)
                    return _recording.Done.Task;
                recording = _recording = new Recording();
            }

            var limit = Timeout.InfiniteTimeSpan;
            if (StopRecordingOnSilence)
                limit = SilenceTimeout;
            if (StopRecordingAfterTimeout && (limit == Timeout.InfiniteTimeSpan || TotalAudioTimeout < limit))
                limit = TotalAudioTimeout;

            if (limit != Timeout.InfiniteTimeSpan)
            {
                Task.Delay(limit, recording.Cancel.Token).ContinueWith(delay =>
                {
                    if (!delay.IsCanceled)
                        Finish(recording, true);
                }, TaskScheduler.Default);
            }

            return recording.Done.Task;
        }

        /// <summary>
        /// With continueProcessing false the recording is dropped: no file and no event.
        /// </summary>
        public Task StopRecording(bool continueProcessing = true)
        {
            Recording recording;
            lock (_lock)
                recording = _recording;

            if (recording != null)
                Finish(recording, continueProcessing);

            return Task.CompletedTask;
        }

        void Finish(Recording recording, bool keep)
        {
            lock (_lock)
            {
                if (_recording != recording)
                    return;
                _recording = null;

                recording.Clock.Stop();
                recording.Cancel.Cancel();
                if (keep)
                    WriteSilence(_filePath, recording.Clock.Elapsed);
            }

            if (!keep)
            {
                recording.Done.TrySetResult(null);
                return;
            }

            recording.Done.TrySetResult(_filePath);
            Task.Run(() => AudioInputReceived?.Invoke(this, _filePath));
        }

        static void WriteSilence(string path, TimeSpan length)
        {
            var dataBytes = (int)(length.TotalSeconds * SampleRate) * 2;

            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataBytes);
                writer.Write(Encoding.ASCII.GetBytes("WAVE"));

                writer.Write(Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write((short)1);             // PCM
                writer.Write((short)1);             // mono
                writer.Write(SampleRate);
                writer.Write(SampleRate * 2);       // bytes per second
                writer.Write((short)2);             // bytes per sample
                writer.Write((short)16);            // bits per sample

                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataBytes);
                writer.Write(new byte[dataBytes]);
            }
        }

        class Recording
        {
            public readonly Stopwatch Clock = Stopwatch.StartNew();
            public readonly CancellationTokenSource Cancel = new CancellationTokenSource();
            public readonly TaskCompletionSource<string> Done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
