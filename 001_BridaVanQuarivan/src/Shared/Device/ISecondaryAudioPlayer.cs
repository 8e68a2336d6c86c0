/*
 * A second player that plays from a URL or a position for a duration, or plays a local file. It
 * tells the client set through SetClient when a file finishes.
 */
using System;

namespace BridaVan.Quarivan.Shared.Device
{
    public interface ISecondaryAudioPlayer
    {
        bool IsPlaying { get; }

        void Play(string url, TimeSpan startsAt, double duration);

        void Play(TimeSpan position, double duration);

        void Play(string localFile);

        void Pause();

        void SetClient(ISimpleAudioPlayerClient client);
    }

    public interface ISimpleAudioPlayerClient
    {
        void OnFinishedPlayingAudioFile();
    }
}
