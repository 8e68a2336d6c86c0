/*
 * Media player contract: play a MediaItem from a start time, pause, resume and seek, read playing,
 * buffering and position state, and get finished or failed item events. Dispose releases the
 * player.
 */
using BridaVan.Quarivan.Shared.Models;
using MediaManager;
using System;
using MediaManager.Library;
using MediaManager.Playback;

namespace BridaVan.Quarivan.Shared.Device
{
    public interface IAudioPlayer
    {
        bool IsPlaying { get; }

        bool IsBuffering { get; }

        TimeSpan Position { get; }

        event MediaItemFinishedEventHandler MediaItemFinished;

        event MediaItemFailedEventHandler MediaItemFailed;

        void Pause();

        void Play(MediaItem mediaItem, TimeSpan startsAt);

        void SeekTo(TimeSpan position);

        void Play();

        void Dispose();
    }
}
