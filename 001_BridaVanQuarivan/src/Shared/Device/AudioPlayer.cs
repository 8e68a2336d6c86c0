/*
 * Wraps the shared cross-platform media manager, forwarding its failure events unchanged and its
 * finished events only while a gate flag is open. Play opens the gate, while Pause and Dispose
 * close it, so a finish reported after pausing or disposing is not passed on to listeners.
 */
using System;
using MediaManager;
using MediaManager.Library;
using MediaManager.Media;
using MediaManager.Playback;

namespace BridaVan.Quarivan.Shared.Device
{
    public class AudioPlayer : IAudioPlayer
    {
        readonly IMediaManager _mediaManager;

        /// <summary>
        /// Starts false, so finished events that arrive before the first Play call are dropped.
        /// </summary>
        bool _canCallFinishedPlaying;

        public event MediaItemFinishedEventHandler MediaItemFinished;
        public event MediaItemFailedEventHandler MediaItemFailed;

        public TimeSpan Position => _mediaManager.Position;
        public bool IsPlaying => CrossMediaManager.Current.IsPlaying();
        public bool IsBuffering => CrossMediaManager.Current.IsBuffering();

        public AudioPlayer()
        {
            _mediaManager = CrossMediaManager.Current;
            // Both handlers are detached again in Dispose; until then the shared manager holds a
            // reference to this instance through these subscriptions.
            _mediaManager.MediaItemFailed += MediaManagerOnMediaItemFailed;
            _mediaManager.MediaItemFinished += MediaManagerOnMediaItemFinished;
        }

        void MediaManagerOnMediaItemFailed(object sender, MediaItemFailedEventArgs e)
        {
            MediaItemFailed?.Invoke(sender, e);
        }

        void MediaManagerOnMediaItemFinished(object sender, MediaItemEventArgs e)
        {
            if (_canCallFinishedPlaying) {
                MediaItemFinished?.Invoke(sender, e);
            }
        }

        public void Dispose()
        {
            _canCallFinishedPlaying = false;

            _mediaManager.MediaItemFinished -= MediaManagerOnMediaItemFinished;
            _mediaManager.MediaItemFailed -= MediaManagerOnMediaItemFailed;
        }

        public void Pause()
        {
            _canCallFinishedPlaying = false;
            _mediaManager.Pause();
        }

        public void Play(MediaItem mediaItem, TimeSpan startsAt)
        {
            // The gate is opened before playback starts so that a finish raised during this play
            // is forwarded.
            _canCallFinishedPlaying = true;
            _mediaManager.Play(mediaItem, startsAt);
        }

        public void SeekTo(TimeSpan position)
        {
            _mediaManager.SeekTo(position);
        }

        public void Play()
        {
            _canCallFinishedPlaying = true;
            _mediaManager.Play();
        }
    }
}
