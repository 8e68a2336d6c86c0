using BridaVan.Quarivan.Listening.Models;
using BridaVan.Quarivan.Shared.Models;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace BridaVan.Quarivan.Listening.Device
{
    /// <summary>
    /// Downloads chapter audio and maps each chapter and version to a file on the device.
    /// </summary>
    public class DeviceStorage
    {
        /// <summary>
        /// Counts attempts across recursive retries and is passed to DataStorage to choose the URL
        /// for each attempt; it resets to 0 after a success or after the last attempt fails.
        /// </summary>
        int _attempts = 0;
        public async Task DownloadAudio(ListeningChapter listeningChapter)
        {
            var url = listeningChapter.File;
            try
            {
                _attempts++;
                url = DataStorage.GetListeningAudio(_attempts, listeningChapter.File);
                var httpClient = new HttpClient();
                var stream = await httpClient.GetStreamAsync(url);

                byte[] data;
                using (var ms = new MemoryStream())
                {
                    await stream.CopyToAsync(ms);
                    data = ms.ToArray();
                }

                File.WriteAllBytes(GetLocalAudioFile(listeningChapter), data);
                _attempts = 0;
            }
            catch (Exception ex)
            {
                _ = ex; // for crash logs

                // In case the file does not exist on the server or live differently or is temporarily down we check for a few attempts
                if (_attempts < 3)
                {
                    await DownloadAudio(listeningChapter);
                    return;
                }

                _attempts = 0;
                throw new Exception("Failed to download listening file: " + url);
            }
        }

        /// <summary>
        /// Rejects file names that resolve outside the chapter directory, such as ones holding
        /// "..".
        /// </summary>
        public string GetLocalAudioFile(ListeningChapter listeningChapter)
        {
            var directoryPath = GetLocalDirectory(listeningChapter);
            var filePath = Path.Combine(directoryPath, listeningChapter.File);

            var fullDirectoryPath = Path.GetFullPath(directoryPath);
            // The trailing separator stops a sibling directory sharing the same prefix from
            // passing the check.
            if (!fullDirectoryPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                fullDirectoryPath += Path.DirectorySeparatorChar;
            }
            var fullFilePath = Path.GetFullPath(filePath);
            if (!fullFilePath.StartsWith(fullDirectoryPath, StringComparison.Ordinal))
            {
                throw new InvalidOperationException("Invalid listening file name: " + listeningChapter.File);
            }

            return filePath;
        }

        // Listening files are not compatible with versions of the Quarivan app
        // Each version should get its own listening directory to isolate each version
        // Should be called outiside the thread or have an added delay
        private string GetLocalDirectory(ListeningChapter listeningChapter)
        {
            // All listening chapters are accessable from the root chapter directory but the version directory is for version control between Quarivan app versions
            var directoryPath = Path.Combine(DataStorage.GetChapter(listeningChapter.Id), "listening");
            // Each version gets its own directory, so a new version is downloaded fresh and never
            // mixed with an older file.
            directoryPath = Path.Combine(directoryPath, listeningChapter.Version.ToString());
            // Creates the directory as a side effect, so even FileExists writes to disk.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            return directoryPath;
        }
        public bool FileExists(ListeningChapter listeningChapter)
        {
            var path = GetLocalAudioFile(listeningChapter);
            return File.Exists(path);
        }
    }
}
