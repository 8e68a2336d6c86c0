/*
 * Plays the stretch of chapter audio that belongs to one word, through a secondary player taken as
 * a new instance from the Xamarin.Forms DependencyService. Until the downloaded file has been
 * loaded, each call hands the player a source: the DeviceStorage file when present, otherwise a
 * remote address from DataStorage. After that, calls pass only a start and a length, so the player
 * reuses the loaded file. Failures are reported to App Center with the word attached and are not
 * rethrown.
 */
using BridaVan.Quarivan.Reading.Device;
using BridaVan.Quarivan.Reading.Models;
using BridaVan.Quarivan.Shared.Device;
using BridaVan.Quarivan.Shared.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Reading.Device
{
    public class DevicePhrasePlayer
    {
        private readonly ISecondaryAudioPlayer _player;
        private readonly DeviceStorage _deviceStorage;

        private readonly ReadingChapter _readingChapter;

        /// <summary>
        /// Set only once the local file has been loaded; while streaming, each call passes a source
        /// again, so a file downloaded in the meantime is picked up.
        /// </summary>
        private bool _didUseLocalFile = false;

        public bool IsPlaying => _player.IsPlaying;

        public DevicePhrasePlayer(ReadingChapter readingChapter, DeviceStorage deviceStorage)
        {
            _player = DependencyService.Get<ISecondaryAudioPlayer>(DependencyFetchTarget.NewInstance);
            _deviceStorage = deviceStorage;
            _readingChapter = readingChapter;
        }

        public void Play(Word word)
        {
            try
            {
                // A word requested while another is playing is ignored, not queued.
                if (IsPlaying) return;

                // Length in milliseconds from the word's span, e.g. 00:00:01.200 to 00:00:01.750
                // gives 550.
                double length = (word.EndsAt - word.StartsAt).TotalMilliseconds;

                if (!_didUseLocalFile)
                {
                    var source = string.Empty;

                    if (_deviceStorage.FileExists(_readingChapter))
                    {
                        source = _deviceStorage.GetLocalAudioFile(_readingChapter);
                        _didUseLocalFile = true;
                    }
                    else
                    {
                        source = DataStorage.GetReadingAudioRandom(_readingChapter.File);
                    }

                    _player.Play(source, word.StartsAt, length);
                }
                else
                {
                    _player.Play(word.StartsAt, length);
                }

            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>();
                attributes.Add("Word", JsonConvert.SerializeObject(word));

                Crashes.TrackError(ex, attributes);
            }   

        }
    }
}
