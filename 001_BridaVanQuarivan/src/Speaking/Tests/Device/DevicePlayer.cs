/*
 * Plays a speaking test's audio through the app-wide media manager, preferring a downloaded local
 * file and otherwise streaming a remote address. The first Play call starts the item. Later calls
 * seek and resume, or switch to the local file once it exists on disk. Media-manager work is
 * posted to the main thread. A failure handler is attached on construction and has to be removed
 * by OnEnd, because the manager outlives this object.
 */
using System;
using MediaManager;
using MediaManager.Library;
using BridaVan.Quarivan.Speaking.Tests.Models;
using BridaVan.Quarivan.Speaking.Tests.Repositories;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Speaking.Tests.Device
{
    public class DevicePlayer
    {
        readonly Test _test;
        readonly IMediaManager _mediaManager;
        DeviceStorage _deviceStorage;

        readonly MediaManager.Playback.MediaItemFailedEventHandler _mediaItemFailed;
        /// <summary>
        /// Set by the first Play call. Later calls reuse the loaded item.
        /// </summary>
        bool _didInitPlay;
        /// <summary>
        /// True once playing the local copy. Until then, each Play rebuilds the storage and checks
        /// again for the file.
        /// </summary>
        bool _didUseLocalFile;

        public bool IsPlaying => _mediaManager.IsPlaying();
        public TimeSpan CurrentTime => _mediaManager.Position;
        public bool IsBuffering => _mediaManager.IsBuffering();

        public DevicePlayer(IDevicePlayerClient client, Chapters.Models.SpeakingChapter speakingChapter, Test test)
        {
            _test = test;
            _mediaManager = CrossMediaManager.Current;
            _deviceStorage = new DeviceStorage(speakingChapter);

            // The handler is attached to the shared media manager, so OnEnd removes it again.
            _mediaItemFailed = (x, args) =>
            {
                client?.MediaItemFailed();
            };
            _mediaManager.MediaItemFailed += _mediaItemFailed;
        }

        /// <summary>
        /// Removes the failure handler from the shared media manager, when the test is left.
        /// </summary>
        public void OnEnd()
        {
            _mediaManager.MediaItemFailed -= _mediaItemFailed;
        }

        public void Pause()
        {
            // The IsPlaying check runs inside the posted action, so state is read when the action
            // runs.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                if (_mediaManager.IsPlaying())
                {
                    _mediaManager.Pause();
                }
            });
        }

        public void Play(TimeSpan startsAt)
        {
            if (!_didUseLocalFile)
            {
                var repository = new TestRepository();
                // Replaces the storage built from the constructor's chapter with one for the
                // chapter stored under the test's ChapterId.
                var chapter = repository.GetSpeakingChapter(_test.ChapterId);
                _deviceStorage = new DeviceStorage(chapter);
            }

            if (!_didInitPlay)
            {
                _didInitPlay = true;

                string uri;
                if (_deviceStorage.FileExists(_test))
                {
                    _didUseLocalFile = true;

                    uri = _deviceStorage.GetLocalAudioFile(_test);
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        uri = "file://" + new Uri(uri).AbsolutePath;
                    }
                }
                else
                {
                    // No local copy yet, so the audio streams from an address DataStorage
                    // supplies.
                    uri = Shared.Models.DataStorage.GetSpeakingTestAudioRandom(_test.File);
                }
                
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    _mediaManager.Play(new MediaItem
                    {
                        MediaUri = uri
                    }, startsAt);
                });
                
                return;
            }
            
            // If the file finished downloading after streaming began, the manager is stopped,
            // disposed and re-initialized, and the local file is played instead.
            if (!_didUseLocalFile && _deviceStorage.FileExists(_test))
            {
                _mediaManager.Stop();
                _mediaManager.Dispose();
                _mediaManager.Init();
                
                var currentTime = startsAt;
                // A zero startsAt means no position was asked for, so the manager's Position is
                // used.
                if (startsAt == default)
                {
                    currentTime = _mediaManager.Position;
                }
                
                var mediaItem = new MediaItem(_deviceStorage.GetLocalAudioFile(_test));
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    _mediaManager.Play(mediaItem, currentTime);
                });
                _didUseLocalFile = true;
                return;
            }
            
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // A zero startsAt only resumes without seeking.
                if (startsAt != default)
                {
                    _mediaManager.SeekTo(startsAt);
                }

                if (!_mediaManager.IsPlaying())
                {
                    _mediaManager.Play();
                }
            });
        }
    }
}
