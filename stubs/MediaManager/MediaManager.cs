// Stand-in for the MediaManager package: the phone's media player behind CrossMediaManager.Current.
// There is no sound on this machine, so the player does the rest of the work: it reads the item (a
// local path, a file:// URI or an http(s) URL, downloaded with HttpClient), takes its length from
// the WAV header, and moves Position forward in real time times Speed from the start position.
// It raises MediaItemFinished when Position reaches the end and MediaItemFailed when the item can't
// be read. As on the device, events come on the app's main thread: the player raises them through
// the SynchronizationContext of the thread that created it (the calling thread when there is none).

using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.Library;
using MediaManager.Media;
using MediaManager.Playback;
using MediaManager.Player;

namespace MediaManager.Library
{
    public class MediaItem
    {
        public MediaItem()
        {
        }

        public MediaItem(string mediaUri)
        {
            MediaUri = mediaUri;
        }

        public string MediaUri { get; set; }
    }
}

namespace MediaManager.Media
{
    public class MediaItemEventArgs : EventArgs
    {
        public MediaItemEventArgs(MediaItem mediaItem)
        {
            MediaItem = mediaItem;
        }

        public MediaItem MediaItem { get; }
    }

    public class MediaItemFailedEventArgs : MediaItemEventArgs
    {
        public MediaItemFailedEventArgs(MediaItem mediaItem, Exception exception) : base(mediaItem)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}

namespace MediaManager.Playback
{
    public delegate void MediaItemFinishedEventHandler(object sender, MediaItemEventArgs e);

    public delegate void MediaItemFailedEventHandler(object sender, MediaItemFailedEventArgs e);
}

namespace MediaManager.Player
{
    public enum MediaPlayerState
    {
        Stopped,
        Buffering,
        Playing,
        Paused,
        Failed
    }
}

namespace MediaManager
{
    public interface IMediaManager : IDisposable
    {
        MediaPlayerState State { get; }

        TimeSpan Position { get; }

        float Speed { get; set; }

        event MediaItemFinishedEventHandler MediaItemFinished;

        event MediaItemFailedEventHandler MediaItemFailed;

        /// <summary>
        /// Makes the player ready again after Dispose.
        /// </summary>
        void Init();

        /// <summary>
        /// Loads the item and plays it from startAt.
        /// </summary>
        Task Play(MediaItem mediaItem, TimeSpan startAt);

        /// <summary>
        /// Resumes the loaded item; an item that has played to its end starts again.
        /// </summary>
        Task Play();

        Task Pause();

        /// <summary>
        /// Stops and goes back to the start of the item.
        /// </summary>
        Task Stop();

        Task SeekTo(TimeSpan position);
    }

    public static class CrossMediaManager
    {
        static IMediaManager _current = new DeviceMediaPlayer();

        public static IMediaManager Current => _current;

        /// <summary>
        /// Switches the player off and gives the app a new one, as a new app process has (for the
        /// phone host, which calls it on the app's main thread).
        /// </summary>
        public static void Reset()
        {
            _current.Dispose();
            _current = new DeviceMediaPlayer();
        }
    }

    public static class MediaManagerExtensions
    {
        public static bool IsPlaying(this IMediaManager mediaManager) => mediaManager.State == MediaPlayerState.Playing;

        public static bool IsBuffering(this IMediaManager mediaManager) => mediaManager.State == MediaPlayerState.Buffering;
    }

    class DeviceMediaPlayer : IMediaManager
    {
        static readonly HttpClient _http = new HttpClient();

        readonly object _lock = new object();
        // Runs while playing; Position is the start position plus its time times Speed.
        readonly Stopwatch _clock = new Stopwatch();
        // Ticks while playing to see when the end is reached.
        readonly Timer _endTimer;
        // The creating thread's context, where the events are raised.
        readonly SynchronizationContext _context = SynchronizationContext.Current;

        MediaItem _item;
        TimeSpan _duration;
        TimeSpan _startPosition;
        MediaPlayerState _state = MediaPlayerState.Stopped;
        float _speed = 1;
        // False when Pause comes while the item is still loading.
        bool _playWhenLoaded;
        // Counts loads, so that a load overtaken by a newer Play or a Stop is dropped.
        int _load;

        public event MediaItemFinishedEventHandler MediaItemFinished;
        public event MediaItemFailedEventHandler MediaItemFailed;

        public DeviceMediaPlayer()
        {
            _endTimer = new Timer(_ => CheckEnd());
        }

        public MediaPlayerState State
        {
            get { lock (_lock) return _state; }
        }

        public TimeSpan Position
        {
            get { lock (_lock) return CurrentPosition(); }
        }

        public float Speed
        {
            get { lock (_lock) return _speed; }
            set
            {
                lock (_lock)
                {
                    if (_state == MediaPlayerState.Playing)
                    {
                        _startPosition = CurrentPosition();
                        _clock.Restart();
                    }
                    _speed = value;
                }
            }
        }

        public void Init()
        {
        }

        public async Task Play(MediaItem mediaItem, TimeSpan startAt)
        {
            int load;
            lock (_lock)
            {
                StopClock();
                load = ++_load;
                _item = mediaItem;
                _duration = TimeSpan.Zero;
                _startPosition = startAt;
                _playWhenLoaded = true;
                _state = MediaPlayerState.Buffering;
            }

            TimeSpan duration;
            try
            {
                var wav = await ReadAsync(mediaItem?.MediaUri).ConfigureAwait(false);
                duration = ReadLength(wav);
            }
            catch (Exception ex)
            {
                lock (_lock)
                {
                    if (load != _load)
                        return;
                    _state = MediaPlayerState.Failed;
                }
                Raise(() => MediaItemFailed?.Invoke(this, new MediaItemFailedEventArgs(mediaItem, ex)));
                return;
            }

            lock (_lock)
            {
                if (load != _load)
                    return;

                _duration = duration;
                _startPosition = Clamp(_startPosition);
                if (_playWhenLoaded)
                    StartClock();
                else
                    _state = MediaPlayerState.Paused;
            }
        }

        public Task Play()
        {
            lock (_lock)
            {
                if (_state == MediaPlayerState.Buffering)
                {
                    _playWhenLoaded = true;
                }
                else if (_item != null && (_state == MediaPlayerState.Paused || _state == MediaPlayerState.Stopped))
                {
                    if (_startPosition >= _duration)
                        _startPosition = TimeSpan.Zero;
                    StartClock();
                }
            }
            return Task.CompletedTask;
        }

        public Task Pause()
        {
            lock (_lock)
            {
                if (_state == MediaPlayerState.Buffering)
                {
                    _playWhenLoaded = false;
                }
                else if (_state == MediaPlayerState.Playing)
                {
                    StopClock();
                    _state = MediaPlayerState.Paused;
                }
            }
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            lock (_lock)
            {
                StopClock();
                // A stop during loading drops the item, whose length is not known yet.
                if (_state == MediaPlayerState.Buffering)
                    _item = null;
                _load++;
                _startPosition = TimeSpan.Zero;
                if (_state != MediaPlayerState.Failed)
                    _state = MediaPlayerState.Stopped;
            }
            return Task.CompletedTask;
        }

        public Task SeekTo(TimeSpan position)
        {
            lock (_lock)
            {
                // While loading the length is not known; the load clamps the position.
                _startPosition = _state == MediaPlayerState.Buffering ? position : Clamp(position);
                if (_state == MediaPlayerState.Playing)
                    _clock.Restart();
            }
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                StopClock();
                _load++;
                _item = null;
                _duration = TimeSpan.Zero;
                _startPosition = TimeSpan.Zero;
                _state = MediaPlayerState.Stopped;
            }
        }

        TimeSpan CurrentPosition()
        {
            if (_state != MediaPlayerState.Playing)
                return _startPosition;

            var position = _startPosition + TimeSpan.FromTicks((long)(_clock.Elapsed.Ticks * (double)_speed));
            return position < _duration ? position : _duration;
        }

        TimeSpan Clamp(TimeSpan position)
        {
            if (position < TimeSpan.Zero)
                return TimeSpan.Zero;
            return position < _duration ? position : _duration;
        }

        void StartClock()
        {
            _state = MediaPlayerState.Playing;
            _clock.Restart();
            _endTimer.Change(20, 20);
        }

        /// <summary>
        /// Keeps the position reached; the caller sets the new state.
        /// </summary>
        void StopClock()
        {
            _startPosition = CurrentPosition();
            _clock.Reset();
            _endTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        void CheckEnd()
        {
            MediaItem finished;
            lock (_lock)
            {
                if (_state != MediaPlayerState.Playing || CurrentPosition() < _duration)
                    return;

                StopClock();
                _state = MediaPlayerState.Stopped;
                finished = _item;
            }
            Raise(() => MediaItemFinished?.Invoke(this, new MediaItemEventArgs(finished)));
        }

        void Raise(Action raise)
        {
            if (_context == null || _context == SynchronizationContext.Current)
                raise();
            else
                _context.Post(_ => raise(), null);
        }

        static async Task<byte[]> ReadAsync(string mediaUri)
        {
            if (Uri.TryCreate(mediaUri, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return await _http.GetByteArrayAsync(uri).ConfigureAwait(false);

            var path = uri != null && uri.IsFile ? uri.LocalPath : mediaUri;
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// The length of a RIFF WAVE file: the size of its data chunk over the byte rate of its
        /// fmt chunk.
        /// </summary>
        static TimeSpan ReadLength(byte[] wav)
        {
            if (wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
                throw new InvalidDataException("The media is not a WAV file.");

            long byteRate = 0;
            long at = 12;
            while (at + 8 <= wav.Length)
            {
                var id = Encoding.ASCII.GetString(wav, (int)at, 4);
                long size = BitConverter.ToUInt32(wav, (int)at + 4);
                at += 8;

                if (id == "fmt " && at + 12 <= wav.Length)
                {
                    byteRate = BitConverter.ToUInt32(wav, (int)at + 8);
                }
                else if (id == "data")
                {
                    if (byteRate == 0)
                        throw new InvalidDataException("The WAV file has no format before its data.");

                    var length = Math.Min(size, wav.Length - at);
                    return TimeSpan.FromTicks(length * TimeSpan.TicksPerSecond / byteRate);
                }

                // Chunks are padded to an even size.
                at += size + (size & 1);
            }

            throw new InvalidDataException("The WAV file has no audio data.");
        }
    }
}
