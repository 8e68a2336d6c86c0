/*
 * Plays a listening chapter's audio through the shared media manager, from a downloaded local file
 * when one exists and otherwise from a remote URI. The first Play builds a new media item. Later
 * calls either switch to the local file if it has appeared since streaming began, keeping the
 * position, or seek and resume the current item. Two flags carry this state between calls, and
 * every media call is posted to the main thread.
 */
using BridaVan.Quarivan.Listening.Models;
using MediaManager;
using MediaManager.Library;
using MediaManager.Player;
using System;
using Xamarin.Forms;
using BridaVan.Quarivan.Shared.Models;
using Xamarin.Essentials;
using BridaVan.Quarivan.Listening.Repositories;

namespace BridaVan.Quarivan.Listening.Device
{
    public class DevicePlayer
    {
        /// <summary>
        /// Replaced in Play by the stored row until the local file is in use, so a newer File or
        /// Version saved meanwhile is picked up.
        /// </summary>
        ListeningChapter _chapter;
        readonly IMediaManager _mediaManager;
        readonly DeviceStorage _deviceStorage;
        bool _didInitPlay = false;
        bool _didUseLocalFile = false;
        public DevicePlayer(ListeningChapter chapter)
        {
            _chapter = chapter;
            _deviceStorage = new DeviceStorage();
            _mediaManager = CrossMediaManager.Current;
        }

        public bool IsPlaying => _mediaManager.IsPlaying();
        public bool IsBuffering => _mediaManager.IsBuffering();
        public TimeSpan CurrentTime => _mediaManager.Position;

        public void Play(TimeSpan startsAt)
        {
            // While audio plays, the call is ignored, including its start time.
            if (_mediaManager.IsPlaying())
                return;

            if (!_didUseLocalFile)
            {
                // Main thread calls are sometimes slow so check for the chapter again but fast
                var repository = new ListeningRepository();
                // Null means either no row or a locked database; in both cases the chapter passed
                // in is kept.
                var chapter = repository.GetListeningChapter(_chapter.Id);
                if (chapter != null)
                {
                    _chapter = chapter;
                }
            }

            if (!_didInitPlay)
            {
                _didInitPlay = true;
                string uri;
                // FileExists also creates the version directory, and it throws
                // InvalidOperationException if File would resolve outside that directory.
                if (_deviceStorage.FileExists(_chapter))
                {
                    _didUseLocalFile = true;

                    uri = _deviceStorage.GetLocalAudioFile(_chapter);
                    // iOS gets the local path as a file URI built from its absolute path.
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                        uri = $"file://{new Uri(uri).AbsolutePath}";
                }
                else
                {
                    uri = DataStorage.GetListeningAudioRandom(_chapter.File);
                }

                // Posted rather than run inline, so Play returns before playback starts.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    _mediaManager.Play(new MediaItem()
                    {
                        MediaUri = uri
                    }, startsAt);
                });
                return;
            }

            // A later call switches from streaming to the local file once a download has finished.
            if (!_didUseLocalFile && _deviceStorage.FileExists(_chapter))
            {
                // Must be set before thread call
                var currentTime = startsAt;
                // A zero start means resume, so the position is read now, before posting; for
                // example, a stream paused at 42 s restarts the local item at 42 s.
                if (startsAt == default)
                {
                    currentTime = _mediaManager.Position;
                }
                // iOS takes the local file as a file URI, as on the first play.
                var uri = _deviceStorage.GetLocalAudioFile(_chapter);
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                    uri = $"file://{new Uri(uri).AbsolutePath}";
                var item = new MediaItem(uri);

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    _mediaManager.Play(item, currentTime);
                });

                // Set right after posting, so the next call resumes this item instead of switching
                // again.
                _didUseLocalFile = true;
                return;
            }

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // The same zero rule applies: no seek, just resume.
                if (startsAt != default)
                {
                    _mediaManager.SeekTo(startsAt);
                }
                _mediaManager.Play();
            });
        }


        public void Pause()
        {
            // This happens on the exam page when user press done, we don't want to play anymore (even if device is rotated)
            if (_mediaManager.IsPlaying())
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    _mediaManager.Pause();
                });
            }
        }
    }
}
