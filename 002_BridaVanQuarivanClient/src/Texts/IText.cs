/*
 * Declares the read-only user-facing strings the client needs: skill names, button captions,
 * permission and review prompts, result labels, sentence kinds, sharing texts and error messages.
 * Any implementation must supply every one of them.
 */
namespace BridaVan.Quarivan.Client.Texts
{
    public interface IText
    {
        /// <summary>
        /// ChapterButton captions read properties with these four skill names from Text.Instance.
        /// </summary>
        string Speaking { get; }
        string Reading { get; }
        string Writing { get; }
        string Listening { get; }
        string ComingSoon { get; }
        string NoInternetConnection { get; }
        string Close { get; }
        string Cancel { get; }
        string AreYouSureYouWantToDelete { get; }
        string Yes { get; }
        string Lesson { get; }
        string Test { get; }
        string MicrophonePermission { get; }
        string Accept { get; }
        string Deny { get; }
        string MissingTargetTextToSpeech { get; }
        string PermissionDenied { get; }
        string CantRecord { get; }
        string AskForReview { get; }
        string NotNow { get; }
        string Finished { get; }
        string MicrophoneIsRequired { get; }
        string SpeechRecognitionIsRequired { get; }
        string Total { get; }
        string Correct { get; }
        string Wrong { get; }
        string MediaFailed { get; }
        string Okay { get; }
        string ListeningTitle { get; }
        string ListeningSubtitle { get; }
        string SpeechRecognitionFailed { get; }
        string FlashCards { get; }
        string Declarative { get; }
        string Question { get; }
        string Response { get; }
        string Imperative { get; }
        string AskToShare { get; }
        string Share { get; }
        string ShareLinkTitle { get; }
        string UnexpectedError { get; }
    }
}
