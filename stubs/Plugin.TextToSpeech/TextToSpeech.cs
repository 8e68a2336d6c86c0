// Stand-in for the Plugin.TextToSpeech package (the phone's voices). The phone has four voices
// installed: en-US, es-ES, fr-FR and it-IT. Speak prints "[speech <locale>] <text>" to standard
// output and takes 60 ms for each character, as a voice takes time to say it; cancelling the token
// stops the voice early and the call returns.

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.TextToSpeech.Abstractions;

namespace Plugin.TextToSpeech.Abstractions
{
    public class CrossLocale
    {
        /// <summary>
        /// The language tag, e.g. "fr-FR".
        /// </summary>
        public string Language { get; set; }

        public string Country { get; set; }

        public string DisplayName { get; set; }
    }

    public interface ITextToSpeech
    {
        Task<IEnumerable<CrossLocale>> GetInstalledLanguages();

        /// <summary>
        /// Says the text in the locale's voice, or in the default en-US voice without one.
        /// </summary>
        Task Speak(string text, CrossLocale crossLocale = null, CancellationToken cancelToken = default);
    }
}

namespace Plugin.TextToSpeech
{
    public static class CrossTextToSpeech
    {
        public static ITextToSpeech Current { get; } = new PhoneVoices();
    }

    class PhoneVoices : ITextToSpeech
    {
        const int MillisecondsPerCharacter = 60;

        static readonly CrossLocale[] _voices =
        {
            new CrossLocale { Language = "en-US", Country = "US", DisplayName = "English (United States)" },
            new CrossLocale { Language = "es-ES", Country = "ES", DisplayName = "Español (España)" },
            new CrossLocale { Language = "fr-FR", Country = "FR", DisplayName = "Français (France)" },
            new CrossLocale { Language = "it-IT", Country = "IT", DisplayName = "Italiano (Italia)" }
        };

        public Task<IEnumerable<CrossLocale>> GetInstalledLanguages()
        {
            return Task.FromResult<IEnumerable<CrossLocale>>(_voices);
        }

        public async Task Speak(string text, CrossLocale crossLocale = null, CancellationToken cancelToken = default)
        {
            if (cancelToken.IsCancellationRequested)
                return;

            text = text ?? string.Empty;
            System.Console.WriteLine($"[speech {crossLocale?.Language ?? "en-US"}] {text}");

            try
            {
                await Task.Delay(text.Length * MillisecondsPerCharacter, cancelToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
            }
        }
    }
}
