// Stand-ins for the app's platform services that the Android platform head implements and
// registers in DependencyService (not in this repository), not a defect: the answer sounds, the
// second audio player and the speech recogniser of the phone, as text.

using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BridaVan.Quarivan.Shared.Device;
using Xamarin.Forms;

namespace PhoneHost
{
    /// <summary>The right/wrong answer sounds: printed as "[sound] right" or "[sound] wrong".</summary>
    public class SoundPlayer : ISoundPlayer
    {
        public void PlayRight() => Host.Current?.Print("[sound] right");

        public void PlayWrong() => Host.Current?.Print("[sound] wrong");
    }

    /// <summary>
    /// A second media player for clips and recordings: it reads the WAV file or URL, takes its
    /// length from the header, prints what it plays, lets the time pass on the main thread and
    /// then calls its client back. Durations are given in milliseconds.
    /// </summary>
    public class SecondaryAudioPlayer : ISecondaryAudioPlayer
    {
        static readonly HttpClient Http = new HttpClient();
        ISimpleAudioPlayerClient _client;
        string _source;
        int _generation;

        public bool IsPlaying { get; private set; }

        public void SetClient(ISimpleAudioPlayerClient client) => _client = client;

        public void Play(string url, TimeSpan startsAt, double duration)
        {
            _source = url;
            Start(startsAt, duration / 1000);
        }

        public void Play(TimeSpan position, double duration) => Start(position, duration / 1000);

        public void Play(string localFile)
        {
            _source = localFile;
            Start(TimeSpan.Zero, null);
        }

        public void Pause()
        {
            _generation++;
            IsPlaying = false;
        }

        async void Start(TimeSpan from, double? seconds)
        {
            var host = Host.Current;
            var generation = ++_generation;
            var source = _source;
            IsPlaying = true;
            double length;
            try
            {
                if (string.IsNullOrEmpty(source)) throw new InvalidOperationException("nothing was loaded");
                length = await WavSeconds(source);
            }
            catch (Exception e)
            {
                if (generation == _generation) IsPlaying = false;
                host?.Print($"[secondary] cannot play {source}: {e.Message}");
                return;
            }
            var play = Math.Max(0, Math.Min(seconds ?? double.MaxValue, length - from.TotalSeconds));
            host?.Print($"[secondary] playing {Path.GetFileName(source)} from {from.TotalSeconds:0.###}s for {play:0.###}s");
            host?.Loop.After(TimeSpan.FromSeconds(play), () =>
            {
                if (generation != _generation) return;
                IsPlaying = false;
                _client?.OnFinishedPlayingAudioFile();
            });
        }

        /// <summary>The length of a PCM WAV file: the data chunk's size over the format's byte rate.</summary>
        static async Task<double> WavSeconds(string source)
        {
            using (var stream = source.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? await Http.GetStreamAsync(source) : File.OpenRead(source))
            {
                var chunk = new byte[12];
                if (await stream.ReadAtLeastAsync(chunk, 12, false) < 12 || Encoding.ASCII.GetString(chunk, 8, 4) != "WAVE") throw new InvalidDataException("not a WAV file");
                int byteRate = 0;
                while (await stream.ReadAtLeastAsync(chunk.AsMemory(0, 8), 8, false) == 8)
                {
                    var size = BitConverter.ToUInt32(chunk, 4);
                    var id = Encoding.ASCII.GetString(chunk, 0, 4);
                    if (id == "data" && byteRate > 0) return (double)size / byteRate;
                    var body = new byte[size + (size & 1)];
                    if (await stream.ReadAtLeastAsync(body, body.Length, false) < body.Length) break;
                    if (id == "fmt " && size >= 12) byteRate = BitConverter.ToInt32(body, 8);
                }
                throw new InvalidDataException("no WAV format and data chunks");
            }
        }
    }

    /// <summary>
    /// The speech recogniser: Record prints what it listens for and hears the next "say" line;
    /// EndRecording before anything was said ends in a recognition error. Results come on the main
    /// thread, as Android's recogniser gives them.
    /// </summary>
    public class SpeechRecognition : ISpeechRecognition
    {
        ISpeechRecognitionParent _parent;

        public void SetParent(ISpeechRecognitionParent parent) => _parent = parent;

        public void Record(string language, string message)
        {
            var host = Host.Current;
            if (host == null) return;
            host.Listener = this;
            host.Print($"[listening {language}] {message}");
        }

        public void EndRecording()
        {
            var host = Host.Current;
            if (host == null || host.Listener != this) return;
            host.Listener = null;
            host.Print("[listening ended] nothing was heard");
            Device.BeginInvokeOnMainThread(() => _parent?.OnSpeechRecognitionError());
        }

        internal void Heard(string phrase) => Device.BeginInvokeOnMainThread(() => _parent?.OnSpeechRecognitionCompleted(phrase));
    }
}
