/*
 * Speaks text for a course or directly in Spanish or English, each returning a bool, and cancels
 * speech.
 */
using BridaVan.Quarivan.Shared.Models;
using Plugin.TextToSpeech;
using System.Threading.Tasks;

namespace BridaVan.Quarivan.Shared.Device
{
    public interface IDeviceTextToSpeech
    {
        Task<bool> Speak(Course course, string text);
        
        Task<bool> SpeakSpanish(string text);

        Task<bool> SpeakEnglish(string text);

        void Cancel();
    }
}
