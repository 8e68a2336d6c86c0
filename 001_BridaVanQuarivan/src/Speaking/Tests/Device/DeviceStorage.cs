using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Tests.Models;
using BridaVan.Quarivan.Shared.Models;

namespace BridaVan.Quarivan.Speaking.Tests.Device
{
    public class DeviceStorage
    {
        /// <summary>
        /// Number of the current attempt. Each attempt's number is passed to
        /// DataStorage.GetSpeakingTestAudio to get that attempt's address.
        /// </summary>
        int _attempts;
        readonly SpeakingChapter _speakingChapter;
        
        public DeviceStorage(SpeakingChapter speakingChapter)
        {
            _speakingChapter = speakingChapter;
        }

        /// <summary>
        /// Each failure retries recursively, up to three attempts in all; the counter resets on
        /// success and after the third failure, so a later call has its three attempts too.
        /// </summary>
        public async Task DownloadAudio(Test test)
        {
            try
            {
                _attempts++;
                // The recursive calls use attempt numbers 1, 2 and 3.
                var uri = DataStorage.GetSpeakingTestAudio(_attempts, test.File);
                var httpClient = new HttpClient();
                // The whole stream is buffered in memory and written in one call, so only a
                // finished download is written to disk.
                var stream = await httpClient.GetStreamAsync(uri);
                
                byte[] bytes;
                using (MemoryStream ms = new MemoryStream())
                {
                    await stream.CopyToAsync(ms);
                    bytes = ms.ToArray();
                }

                File.WriteAllBytes(GetLocalAudioFile(test), bytes);
                _attempts = 0;
            }
            catch (Exception)
            {
                if (_attempts < 3)
                {
                    await DownloadAudio(test);
                }
                else
                {
                    _attempts = 0;
                    throw new Exception("Failed to download speaking test file: " + test.File);
                }
            }
        }
        
        public string GetLocalAudioFile(Test test)
        {
            // Creates the "tests" folder on every call, so even FileExists can create folders.
            var directory = Path.Combine(GetLocalDirectory(_speakingChapter), "tests");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return Path.Combine(directory, test.File);
        }
        
        string GetLocalDirectory(SpeakingChapter speakingChapter)
        {
            var chapterDirectory = DataStorage.GetChapter(speakingChapter.Id);
            var speakingDirectory = Path.Combine(chapterDirectory, "speaking");
            // Including the version in the path keeps files of different chapter versions apart.
            speakingDirectory = Path.Combine(speakingDirectory, speakingChapter.Version.ToString());
            
            if (!Directory.Exists(speakingDirectory))
            {
                Directory.CreateDirectory(speakingDirectory);
            }
            return speakingDirectory;
        }

        public bool FileExists(Test test)
        {
            return File.Exists(GetLocalAudioFile(test));
        }

        public void Delete(SpeakingChapter speakingChapter)
        {
            // GetLocalDirectory creates the folder if it is missing, so the recursive delete below
            // always finds it.
            var directory = GetLocalDirectory(speakingChapter);
            Directory.Delete(directory, true);
        }
    }
}
