/*
 * Records speech in a given language and reports the recognized phrase, or an error, to the parent
 * set through SetParent.
 */
namespace BridaVan.Quarivan.Shared.Device
{
    public interface ISpeechRecognition
    {
        void Record(string language, string message);

        void EndRecording();

        void SetParent(ISpeechRecognitionParent parent);
    }

    public interface ISpeechRecognitionParent
    {
        void OnSpeechRecognitionCompleted(string phrase);

        void OnSpeechRecognitionError();
    }
}
