using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.FlashCards.Models;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace BridaVan.Quarivan.FlashCards.Device
{
    public class DeviceStorage
    {
        #region Properties

        private int _attempts;

        #endregion Properties

        #region Constructors

        public DeviceStorage()
        {

        }

        #endregion Constructors

        #region Methods


        /// <summary>
        /// Downloads one flashcard's audio and writes it to the chapter's local folder, retrying
        /// after any failure until three attempts have been made. _attempts is an instance
        /// field, so one DeviceStorage shared across parallel downloads would share the count.
        /// </summary>
        public async Task DownloadAudio(FlashCardChapter flashCardChapter, Deck deck, FlashCard flashCard)
        {
            try
            {
                // The attempt number is passed to GetFlashCardAudio, so each retry builds its
                // source from a different attempt value.
                _attempts++;

                var source = Shared.Models.DataStorage.GetFlashCardAudio(_attempts, deck.Container, flashCard.File);

                using (HttpClient client = new HttpClient())
                {
                    var stream = await client.GetStreamAsync(source);

                    byte[] data;

                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        await stream.CopyToAsync(memoryStream);

                        // The whole response is buffered in memory before anything is written, so
                        // a failed transfer never leaves a partly written file.
                        data = memoryStream.ToArray();
                    }

                    File.WriteAllBytes(GetLocalAudioFile(flashCardChapter, deck, flashCard), data);

                    // Reset after a successful write, so the next card starts counting from
                    // one.
                    _attempts = 0;
                }
            }
            catch (Exception)
            {
                // Each retry is a recursive call; with the counter at 1, 2 and 3 this gives three
                // attempts before the error is tracked, and the counter is reset so the next card
                // has three attempts too. No exception leaves this method.
                if (_attempts < 3)
                {
                    await DownloadAudio(flashCardChapter, deck, flashCard);
                }
                else
                {
                    _attempts = 0;
                    new Exception().TrackError("failed to download flashcard", flashCard);
                }
            }
        }
        /// <summary>
        /// Builds chapter/flashcards/{version}/{container}/{file} and creates the folders as a side
        /// effect, so callers can write to the returned path directly.
        /// </summary>
        public string GetLocalAudioFile(FlashCardChapter flashCardChapter, Deck deck, FlashCard flashCard)
        {
            var path = Path.Combine(GetLocalDirectory(flashCardChapter), deck.Container);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return Path.Combine(path, flashCard.File);
        }

        private string GetLocalDirectory(FlashCardChapter flashCardChapter)
        {
            var path = Path.Combine(Shared.Models.DataStorage.GetChapter(flashCardChapter.Id), "flashcards");

            // The chapter version is part of the path, so audio from an older version is never
            // found as current.
            path = Path.Combine(path, flashCardChapter.Version.ToString());

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Calling this creates the deck folder even when the file is missing.
        /// </summary>
        public bool FileExists(FlashCardChapter flashCardChapter, Deck deck, FlashCard flashCard)
        {
            if (File.Exists(GetLocalAudioFile(flashCardChapter, deck, flashCard)))
            {
                return true;
            }

            return false;
        }

        #endregion Methods
    }
}
