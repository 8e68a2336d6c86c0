using Xamarin.Forms;

namespace BridaVan.Quarivan.Shared.Messaging
{
    /// <summary>
    /// Tells the platform about the app's media use, e.g. to switch the audio session before the
    /// microphone opens.
    /// </summary>
    public class MediaMessaging
    {
        public void OnWillRecord()
        {
            MessagingCenter.Send(this, nameof(OnWillRecord));
        }
    }
}
