/*
 * Sends a single bool through Xamarin.Forms MessagingCenter under the "IsLightContent" message
 * name, with iOSStatusBarHelper as the sender type, for any code subscribed to it.
 */
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Themes
{
    public class iOSStatusBarHelper
    {
        public static string IsLightContentMessage
        {
            get
            {
                return "IsLightContent";
            }
        }

        public void UpdateStatusBar(bool isLightContent)
        {
            MessagingCenter.Send<iOSStatusBarHelper, bool>(this, IsLightContentMessage, isLightContent);
        }
    }
}
