using System.Threading.Tasks;
using BridaVan.Quarivan.FlashCards.Models;
using BridaVan.Quarivan.Shared.Device;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Models;

namespace BridaVan.Quarivan.FlashCards.Device
{
    /// <summary>
    /// The device voice of a flash card session: it asks the card's prompt in the language the
    /// course is taught in and pronounces words in the course's target language.
    /// </summary>
    public class DeviceSpeech
    {
        #region Properties

        private readonly IDeviceTextToSpeech _textToSpeech;

        #endregion Properties

        #region Constructors

        public DeviceSpeech()
        {
            _textToSpeech = new DeviceTextToSpeech();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The prompt is the card's text in the learner's own language, so it is spoken in the
        /// course's language of instruction. Returns false when no voice could speak it.
        /// </summary>
        public async Task<bool> Ask(Course course, FlashCard flashCard)
        {
            if (course.TaughtIn == TaughtIn.Spanish)
            {
                return await _textToSpeech.SpeakSpanish(flashCard.Text);
            }

            return await _textToSpeech.SpeakEnglish(flashCard.Text);
        }

        /// <summary>
        /// Speaks the text in the course's target language.
        /// </summary>
        public async Task<bool> Speak(Course course, string text)
        {
            return await _textToSpeech.Speak(course, text);
        }

        /// <summary>
        /// Stops the prompt or word being spoken, if any.
        /// </summary>
        public void Cancel()
        {
            _textToSpeech.Cancel();
        }

        #endregion Methods
    }
}
