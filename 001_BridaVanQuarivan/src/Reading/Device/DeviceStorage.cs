/*
 * Downloads chapter audio and illustration images into a per-chapter, per-version folder and
 * reports whether they are already on disk. Each download keeps its own attempt counter on the
 * instance and passes it to the DataStorage URL builder. It buffers the whole response in memory,
 * writes it to the local path and retries on any exception. GetLocalDirectory sits under every
 * path method and creates the folder as a side effect, so even an existence check makes the
 * directory.
 */
using BridaVan.Quarivan.Reading.Models;
using BridaVan.Quarivan.Shared.Models;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace BridaVan.Quarivan.Reading.Device
{
    public class DeviceStorage
    {
        private int _readingAudioAttempt = 0;

        /// <summary>
        /// The attempt number is passed to the URL builder, so each retry may use a different
        /// source. There are 3 attempts in total, after which it throws. The counter resets on
        /// success and after the last failure, so each download gets its 3 attempts.
        /// </summary>
        public async Task DownloadAudio(ReadingChapter readingChapter)
        {
            try
            {
                _readingAudioAttempt++;

                var readingAudioUrl = DataStorage.GetReadingAudio(_readingAudioAttempt, readingChapter.File);

                HttpClient httpClient = new HttpClient();
                var stream = await httpClient.GetStreamAsync(readingAudioUrl);

                byte[] buffer;

                using (var memoryStream = new MemoryStream())
                {
                    await stream.CopyToAsync(memoryStream);
                    buffer = memoryStream.ToArray();
                }

                // A failure here, not only in the network steps, also leads to a retry;
                // WriteAllBytes replaces any existing file.
                File.WriteAllBytes(GetLocalAudioFile(readingChapter), buffer);

                _readingAudioAttempt = 0;
            }
            catch
            {
                if (_readingAudioAttempt < 3)
                {
                    // The retry runs by recursion inside the catch, so the exception thrown on the
                    // third failure passes out through every waiting frame without being caught
                    // again: failures on attempts 1 and 2 retry, and a failure on attempt 3
                    // throws.
                    await DownloadAudio(readingChapter);
                }
                else
                {
                    _readingAudioAttempt = 0;
                    throw new Exception("Failed to download reading file: " + readingChapter.File);
                }
            }
        }

        /// <summary>
        /// Attempt counter for DownloadPictures, kept apart from the audio counter.
        /// </summary>
        private int _readingImageAttempt = 0;


        /// <summary>
        /// Uses the same three-attempt scheme as DownloadAudio, but after the third failure it
        /// resets the counter and returns normally. The caller can then learn whether the image was
        /// saved only through FileExists.
        /// </summary>
        public async Task DownloadPictures(ReadingChapter readingChapter, Illustration picture)
        {
            var url = string.Empty;

            try
            {
                _readingImageAttempt++;

                url = DataStorage.GetReadingPicture(_readingImageAttempt, picture.File);

                HttpClient httpClient = new HttpClient();
                var stream = await httpClient.GetStreamAsync(url);

                byte[] buffer;

                using (var memoryStream = new MemoryStream())
                {
                    await stream.CopyToAsync(memoryStream);
                    buffer = memoryStream.ToArray();
                }

                File.WriteAllBytes(GetLocalImageFile(readingChapter, picture), buffer);

                _readingImageAttempt = 0;
            }
            catch (Exception)
            {
                if (_readingImageAttempt < 3)
                {
                    await DownloadPictures(readingChapter, picture);
                }
                else
                {
                    _readingImageAttempt = 0;
                }
            }
        }

        public bool FileExists(ReadingChapter readingChapter)
        {
            // A null chapter counts as not downloaded; the illustration overload has no such
            // check.
            if (readingChapter == null) return false;

            return File.Exists(GetLocalAudioFile(readingChapter));
        }

        public bool FileExists(ReadingChapter readingChapter, Illustration picture)
        {
            return File.Exists(GetLocalImageFile(readingChapter, picture));
        }

        private string GetLocalDirectory(ReadingChapter readingChapter)
        {
            // The path is the chapter folder from DataStorage, then "reading", then the version. A
            // chapter whose Version changes therefore looks undownloaded and is fetched again into
            // a new folder.
            var localDirectory = Path.Combine(DataStorage.GetChapter(readingChapter.Id), "reading");
            localDirectory = Path.Combine(localDirectory, readingChapter.Version.ToString());

            if (!Directory.Exists(localDirectory))
                Directory.CreateDirectory(localDirectory);
                        
            return localDirectory;
        }

        public string GetLocalAudioFile(ReadingChapter readingChapter)
        {
            return Path.Combine(GetLocalDirectory(readingChapter), readingChapter.File);
        }

        public string GetLocalImageFile(ReadingChapter readingChapter, Illustration picture)
        {
            return Path.Combine(GetLocalDirectory(readingChapter), picture.File);
        }
    }
}
