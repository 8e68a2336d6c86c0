/*
 * Callbacks from the flashcard service: media failure, answer about to play, student's answer
 * about to replay, card completed.
 */
using BridaVan.Quarivan.FlashCards.Device;
using Plugin.AudioRecorder;
using Plugin.TextToSpeech;

namespace BridaVan.Quarivan.FlashCards
{
    public interface IFlashCardServiceClient
    {
        #region Methods

        void MediaItemFailed();

        void OnWillPlayAnswer();

        void OnWillReplayStudentsAnswer();

        void OnDidFlashCardCompleted();

        #endregion Methods
    }
}
