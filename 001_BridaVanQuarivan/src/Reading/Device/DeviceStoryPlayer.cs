/*
 * Streams or plays the whole chapter narration through the process-wide CrossMediaManager and
 * tells the client when an item finishes. Play picks the source on first use or after an item has
 * ended. It switches from the remote stream to the downloaded file once that file appears, and
 * otherwise resumes with an optional seek. Every media call is posted to the main thread. Dispose
 * stops and resets the shared manager and makes later Play calls do nothing.
 */
using BridaVan.Quarivan.Reading.Models;
using BridaVan.Quarivan.Reading.Repositories;
using BridaVan.Quarivan.Shared.Device;
using BridaVan.Quarivan.Shared.Models;
using MediaManager;
using MediaManager.Library;
using MediaManager.Media;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Reading.Device
{
    public class DeviceStoryPlayer
    {
        private ReadingChapter _readingChapter;

        private readonly DeviceStorage _deviceStorage;
        private readonly IDeviceStoryPlayerClient _client;

        /// <summary>
        /// Read anew on each use, so every player in the app drives the same singleton.
        /// </summary>
        private IMediaManager _mediaManager => CrossMediaManager.Current;

        public bool IsPlaying => _mediaManager.IsPlaying();
        public bool IsBuffering => _mediaManager.IsBuffering();
        public TimeSpan Position => _mediaManager.Position;

        bool _hasBeenDisposed;

        public DeviceStoryPlayer(ReadingChapter readingChapter, DeviceStorage deviceStorage, IDeviceStoryPlayerClient client)
        {
            _readingChapter = readingChapter;
            _deviceStorage = deviceStorage;
            _client = client;

            // Subscribed per instance on the shared manager and removed only in Dispose, so a
            // player that is never disposed keeps receiving finish events.
            _mediaManager.MediaItemFinished += MediaManagerOnMediaItemFinished;
        }

        public void Dispose()
        {
            _hasBeenDisposed = true;

            _mediaManager.Pause();
            _mediaManager.Stop();
            _mediaManager.MediaItemFinished -= MediaManagerOnMediaItemFinished;
            _mediaManager.Dispose();
            // Disposing the singleton and then calling Init leaves a fresh manager for the next
            // player.
            _mediaManager.Init();

        }

        void MediaManagerOnMediaItemFinished(object sender, MediaItemEventArgs e)
        {
            // Clearing this makes the next Play load a source again instead of resuming a finished
            // item.
            _didInitPlay = false;
            _client?.StoryEnded();
        }

        private bool _didInitPlay = false;

        private bool _didUseLocalFile = false;

        public void Play(TimeSpan startsAt = default)
        {
            if (_hasBeenDisposed) return;

            // Until the local file is in use, the chapter is reloaded from the repository, because
            // its stored Version decides the local path. A lock on that read returns null, and the
            // current record is kept.
            if (!_didUseLocalFile)
            {
                var repository = new ReadingRepository();
                var localResult = repository.GetReadingChapter(_readingChapter.Id);

                if (localResult != null)
                {
                    _readingChapter = localResult;
                }
            }

            if (!_didInitPlay)
            {
                _didInitPlay = true;

                string url;

                if (_deviceStorage.FileExists(_readingChapter))
                {
                    _didUseLocalFile = true;

                    url = _deviceStorage.GetLocalAudioFile(_readingChapter);

                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                        url = "file://" + new Uri(url).AbsolutePath;
                }
                else
                {
                    url = DataStorage.GetReadingAudioRandom(_readingChapter.File);
                }

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    _mediaManager.Play(new MediaItem()
                    {
                        MediaUri = url
                    }, startsAt);
                });
            }
            else if (!_didUseLocalFile && _deviceStorage.FileExists(_readingChapter))
            {
                var position = startsAt;

                // A zero start is taken to mean no start was given, so the switch keeps the
                // current stream position; a caller cannot ask for the very beginning here.
                if (startsAt == default)
                    position = _mediaManager.Position;

                var url = _deviceStorage.GetLocalAudioFile(_readingChapter);

                if (DeviceInfo.Platform == DevicePlatform.iOS)
                    url = "file://" + new Uri(url).AbsolutePath;

                var item = new MediaItem(url);


                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    _mediaManager.Play(item, position);
                });

                _didUseLocalFile = true;
            }
            else
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Here too a zero start skips the seek and simply resumes.
                    if (startsAt != default)
                        _mediaManager.SeekTo(startsAt);

                    _mediaManager.Play();
                });
            }

            // Covers disposal that happened while this call was running; posted so it runs after
            // the play queued above.
            if (_hasBeenDisposed)
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => _mediaManager.Stop());
        }

        public  void Pause()
        {
            if (_mediaManager.IsPlaying())
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    _mediaManager.Pause();
                });
            }
        }

        public void SetSpeed(double speed)
        {
            // Speed is a float on the manager, so the double is narrowed.
            if (_mediaManager != null)
                _mediaManager.Speed = (float)speed;
        }
    }
}
