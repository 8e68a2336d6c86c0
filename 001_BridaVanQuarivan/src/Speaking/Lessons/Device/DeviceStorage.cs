/*
 * Downloads a lesson's audio and works out where it lives on disk: the chapter's directory, then
 * speaking, the chapter Version, lessons, and finally the lesson's File name. Path lookups create
 * any missing folders, so even FileExists can write to disk. DevicePlayer uses FileExists and
 * GetLocalAudioFile to choose between local and streamed playback.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Speaking.Lessons.Device
{
    public class DeviceStorage
    {
        /// <summary>
        /// Attempt counter shared by every DownloadAudio call on this instance; its value is passed
        /// to the URI builder.
        /// </summary>
        private int _lessonAttempts;
        private readonly SpeakingChapter _speakingChapter;
        
        public DeviceStorage(SpeakingChapter speakingChapter)
        {
            _speakingChapter = speakingChapter;
        }

        /// <summary>
        /// Tries up to three times, passing the attempt number to build the URI. The counter resets
        /// on success and after the final failure, so each call has its three attempts.
        /// </summary>
        public async Task DownloadAudio(Lesson lesson)
        {
            // Declared outside the try so the final exception message carries the last URI tried.
            var uri = lesson.File;
            try
            {
                _lessonAttempts++;
                uri = DataStorage.GetSpeakingLessonAudio(_lessonAttempts, lesson.File);
                HttpClient httpClient = new HttpClient();
                var stream = await httpClient.GetStreamAsync(uri); 
                
                byte[] data;
                using (var memoryStream = new MemoryStream())
                {
                    // The whole body is buffered in memory before anything is written, so a
                    // failure during the transfer leaves no partial file.
                    await stream.CopyToAsync(memoryStream);
                    data = memoryStream.ToArray();
                }

                File.WriteAllBytes(GetLocalAudioFile(lesson), data);
                _lessonAttempts = 0;
            }
            catch (Exception e)
            {
                _ = e;
                // Example: attempts 1 and 2 fail and recurse; when attempt 3 fails, the counter
                // goes back to zero and the exception names the third URI.
                if (_lessonAttempts < 3)
                {
                    await DownloadAudio(lesson);
                }
                else
                {
                    _lessonAttempts = 0;
                    throw new Exception("Failed to download speaking lesson file: " + uri);
                }
            }
        }

        public string GetLocalAudioFile(Lesson lesson)
        {
            var localFolder = Path.Combine(GetLocalDirectory(_speakingChapter), "lessons");
            if (!Directory.Exists(localFolder))
            {
                Directory.CreateDirectory(localFolder);
            }

            return Path.Combine(localFolder, lesson.File);
        }
        
        private string GetLocalDirectory(SpeakingChapter speakingChapter)
        {
            var directory = Path.Combine(DataStorage.GetChapter(speakingChapter.Id), "speaking");
            // The Version segment gives each chapter version its own folder, so a file downloaded
            // for one version is not found under another.
            directory = Path.Combine(directory, speakingChapter.Version.ToString());
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            return directory;
        }

        public bool FileExists(Lesson lesson)
        {
            var file = GetLocalAudioFile(lesson);
            return File.Exists(file);
        }
    }
}
