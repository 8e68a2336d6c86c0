/*
 * Builds fully opaque colors from a fixed set of choices and sends one, with a text-color flag, as
 * an AndroidStyle through Xamarin.Forms MessagingCenter under the "UpdateStatusBar" message name,
 * for any code subscribed to it.
 */
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Themes
{
    public class RGBColor
    {
        public int Alpha { get; set; }
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }

        /// <summary>
        /// Every branch calls SetRGBColor, so Alpha is always 255; Selected.White has no case of
        /// its own and falls to the default, giving 255, 255, 255, as would any out-of-range value
        /// cast to Selected.
        /// </summary>
        public RGBColor(Selected selected) 
        {
            switch (selected)
            { //baby-blue
                case Selected.Color1:
                    SetRGBColor(128, 222, 234);
                    break;
                case Selected.Color2:
                    SetRGBColor(26, 50, 72);
                    break;
                case Selected.Color3:
                    SetRGBColor(255, 171, 145);
                    break;
                case Selected.Color4:
                    SetRGBColor(243, 245, 246);
                    break;
                case Selected.Color5:
                    SetRGBColor(36, 76, 109);
                    break;
                case Selected.Color6:
                    SetRGBColor(47, 123, 163);
                    break;
                default:
                    SetRGBColor(255, 255, 255);
                    break;
            }
                     
        }

        private void SetRGBColor(int red, int green, int blue)
        {
            Alpha = 255;
            Red = red;
            Green = green;
            Blue = blue;
        }     

        public enum Selected { 
            Color1,
            Color2,
            Color3,
            Color4,
            Color5,
            Color6,
            White
        }
    }


    public class AndroidStyle
    {
        public RGBColor RBGColor { get; set; }

        public bool IsWhiteText { get; set; }
    }
    
    public class AndroidStyleHelper
    {
        /// <summary>
        /// A subscriber receives UpdateStatusBar's payload only if it matches this name, sender
        /// type AndroidStyleHelper and argument type AndroidStyle.
        /// </summary>
        public static string UpdateStatusBarMessage
        {
            get
            {
                return "UpdateStatusBar";
            }
        }

        public void UpdateStatusBar(RGBColor rGBColor, bool isWhiteText)
        {
            // The RGBColor is passed by reference, so subscribers see later changes to its
            // properties.
            MessagingCenter.Send<AndroidStyleHelper, AndroidStyle>(this, UpdateStatusBarMessage, new AndroidStyle { RBGColor = rGBColor, IsWhiteText = isWhiteText });
        }
    }
}
