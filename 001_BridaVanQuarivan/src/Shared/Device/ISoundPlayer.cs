/*
 * Plays the right and wrong feedback sounds.
 */
using BridaVan.Quarivan.Shared.Models;

namespace BridaVan.Quarivan.Shared.Device
{
    public interface ISoundPlayer
    {
        void PlayRight();

        void PlayWrong();
    }
}
