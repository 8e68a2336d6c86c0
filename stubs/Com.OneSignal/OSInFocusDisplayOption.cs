// Stand-in for OneSignal's abstractions: how a notification that arrives while the app is open
// is shown.
namespace Com.OneSignal.Abstractions
{
    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }
}
