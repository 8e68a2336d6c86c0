/*
 * Speaks text aloud through the device text-to-speech engine in the course's target language,
 * returning true when speaking completes and false on any failure. Each language method queries
 * the installed voices and picks one by a strict language match, then by a looser one. It copies
 * that voice into a new locale and speaks with a fresh cancellation source. The latest source is
 * kept in a field so Cancel can stop the current utterance. Failures are reported to App Center
 * crash tracking together with the installed voice list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Models;
using Microsoft.AppCenter.Crashes;
using Plugin.TextToSpeech;
using Plugin.TextToSpeech.Abstractions;

namespace BridaVan.Quarivan.Shared.Device
{
    public class DeviceTextToSpeech : IDeviceTextToSpeech
    {
        /// <summary>
        /// Replaced on every speak call; Cancel acts only on the most recent one.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;

        public async Task<bool> Speak(Course course, string text)
        {
            if (course.TargetLanguage == TargetLanguage.English) {
                return await SpeakEnglish(text);
            } else if (course.TargetLanguage == TargetLanguage.French) {
                return await SpeakFrench(text);
            } else {
                // Every target language other than English or French lands here, so this method
                // never chooses SpeakSpanish.
                return await SpeakItalian(text);
            }
        }

        async Task<bool> SpeakFrench(string text)
        {

            // Starts empty so the catch block can still enumerate it when fetching the installed
            // languages throws.
            IEnumerable<CrossLocale> locales = new List<CrossLocale>();
            try {

                locales = await CrossTextToSpeech.Current.GetInstalledLanguages();

                CrossLocale localeFrench;
                try {
                    // First throws when nothing matches, and the catch then retries with a looser
                    // test. For example, a device offering only Language "fr" with Country "CA"
                    // fails this test but is picked by the StartsWith("fr") fallback. If the
                    // fallback also finds nothing, its exception reaches the outer catch and the
                    // method returns false.
                    localeFrench = locales.First(x => x.Language == "fr-FR" || (x.Language == "fr" && x.Country == "FR"));
                } catch {
                    localeFrench = locales.First(x => x.Language == "fra" || x.Language.ToLower().StartsWith("fr"));
                }
                // Only display name, country and language are carried over into the locale passed
                // to Speak.
                var locale = new CrossLocale {
                    DisplayName = localeFrench.DisplayName,
                    Country = localeFrench.Country,
                    Language = localeFrench.Language
                };

                _cancellationTokenSource = new CancellationTokenSource();

                // Awaited, so true is returned only after this call finishes without throwing.
                await CrossTextToSpeech.Current.Speak(text, crossLocale: locale, cancelToken: _cancellationTokenSource.Token);

                return true;
            } catch (Exception ex) {
                var dict = new Dictionary<string, string>();
                // Keys by display name and keeps the first language seen for a repeated name,
                // because Add would throw on a duplicate key.
                foreach (var locale in locales) {
                    if (!dict.ContainsKey(locale.DisplayName)) {
                        dict.Add(locale.DisplayName, locale.Language);
                    }
                }
                Crashes.TrackError(ex, dict);
            }

            return false;
        }

        public async Task<bool> SpeakEnglish(string text)
        {

            IEnumerable<CrossLocale> locales = new List<CrossLocale>();
            try
            {

                locales = await CrossTextToSpeech.Current.GetInstalledLanguages();

                CrossLocale localeEnglish;
                try
                {
                    // Accepts "en-US" or bare "en"; a device with only "en-GB" misses here and is
                    // caught by the StartsWith("en") fallback.
                    localeEnglish = locales.First(x => x.Language == "en-US" || (x.Language == "en"));
                }
                catch
                {
                    localeEnglish = locales.First(x => x.Language == "en-US" || x.Language == "en" || x.Language == "eng" || x.Language.ToLower().StartsWith("en"));
                }
                var locale = new CrossLocale {
                    DisplayName = localeEnglish.DisplayName,
                    Country = localeEnglish.Country,
                    Language = localeEnglish.Language
                };

                _cancellationTokenSource = new CancellationTokenSource();

                await CrossTextToSpeech.Current.Speak(text, crossLocale: locale, cancelToken: _cancellationTokenSource.Token);

                return true;
            }
            catch (Exception ex)
            {

                var dict = new Dictionary<string, string>();
                foreach (var locale in locales)
                {
                    if (!dict.ContainsKey(locale.DisplayName))
                    {
                        dict.Add(locale.DisplayName, locale.Language);
                    }
                }

                Crashes.TrackError(ex, dict);
            }

            return false;
        }

        public async Task<bool> SpeakItalian(string text)
        {

            IEnumerable<CrossLocale> locales = new List<CrossLocale>();
            try {

                locales = await CrossTextToSpeech.Current.GetInstalledLanguages();

                CrossLocale localeItalian;
                try {
                    // Unlike the other languages, the strict test here leaves out "it-IT"; that
                    // value is accepted by the fallback instead.
                    localeItalian = locales.First(x => x.Language == "ita" || x.Language == "it");
                } catch {
                    localeItalian = locales.First(x => x.Language == "it-IT" || x.Language == "it" || x.Language == "ita" || x.Language.ToLower().StartsWith("it"));
                }
                var locale = new CrossLocale {
                    DisplayName = localeItalian.DisplayName,
                    Country = localeItalian.Country,
                    Language = localeItalian.Language
                };

                _cancellationTokenSource = new CancellationTokenSource();

                await CrossTextToSpeech.Current.Speak(text, crossLocale: locale, cancelToken: _cancellationTokenSource.Token);

                return true;
            } catch (Exception ex) {

                var dict = new Dictionary<string, string>();
                foreach (var locale in locales)
                {
                    if (!dict.ContainsKey(locale.DisplayName))
                    {
                        dict.Add(locale.DisplayName, locale.Language);
                    }
                }
                Crashes.TrackError(ex, dict);
            }

            return false;
        }

        public void Cancel()
        {
            // Returns early when nothing has been spoken yet or the latest source is already
            // cancelled, so Cancel can be called repeatedly.
            if (_cancellationTokenSource == null) {
                return;
            }

            if (_cancellationTokenSource?.IsCancellationRequested ?? true) {
                return;
            }

            _cancellationTokenSource?.Cancel();
        }

        public async Task<bool> SpeakSpanish(string text)
        {

            IEnumerable<CrossLocale> locales = new List<CrossLocale>();
            try
            {

                locales = await CrossTextToSpeech.Current.GetInstalledLanguages();

                CrossLocale localeSpanish;
                try
                {
                    // Prefers Mexican Spanish, then Spain Spanish. A device with only another
                    // Spanish variant, such as "es" with Country "US", matches neither test, so
                    // the error is logged and false is returned.
                    localeSpanish = locales.First(x => x.Language == "es-MX" || (x.Language == "es" && x.Country == "MX"));
                }
                catch
                {
                    localeSpanish = locales.First(x => x.Language == "es-ES" || (x.Language == "es" && x.Country == "ES"));
                }
                var locale = new CrossLocale
                {
                    DisplayName = localeSpanish.DisplayName,
                    Country = localeSpanish.Country,
                    Language = localeSpanish.Language
                };

                _cancellationTokenSource = new CancellationTokenSource();

                await CrossTextToSpeech.Current.Speak(text, crossLocale: locale, cancelToken: _cancellationTokenSource.Token);

                return true;
            }
            catch (Exception ex)
            {
                var dict = new Dictionary<string, string>();
                foreach (var locale in locales)
                {
                    if (!dict.ContainsKey(locale.DisplayName))
                    {
                        dict.Add(locale.DisplayName, locale.Language);
                    }
                }

                Crashes.TrackError(ex, dict);
            }

            return false;
        }
    }
}
