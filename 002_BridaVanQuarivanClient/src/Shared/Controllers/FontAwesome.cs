/*
 * A Label that draws icon-font glyphs. It picks the font by platform and by the weight given to
 * the write-only Family property. It starts as Solid, and each later Family assignment replaces
 * the font. On Android the font is named by the asset file, then '#', then the family name. Other
 * platforms use one family name and tell Solid apart by bold attributes.
 */
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Shared.Controllers
{
    public class FontAwesome : Label
    {
        public FontAwesomeFamily Family
        {
            set
            {
                if (value == FontAwesomeFamily.Light)
                {
                    SetLightFamily();
                }
                else if (value == FontAwesomeFamily.Brand)
                {
                    SetBrandFamily();
                }
                else if (value == FontAwesomeFamily.Regular)
                {
                    SetRegularFamily();
                }
                else
                {
                    // Any FontAwesomeFamily value not matched above falls back to Solid.
                    SetSolidFamily();
                }
            }
        }

        public FontAwesome()
        {
            SetSolidFamily();
        }

        private void SetSolidFamily()
        {
            // Android font strings take the form file#family.
            if (Device.RuntimePlatform == Device.Android)
            {
                FontFamily = "Font Awesome 5 Pro-Solid-900.otf#Font Awesome 5 Pro";
            }
            else
            {
                // Outside Android, bold is the only thing that marks Solid. The other setters
                // therefore reset attributes to None so that switching away from Solid drops the
                // bold.
                FontAttributes = FontAttributes.Bold;
                FontFamily = "Font Awesome 5 Pro";
            }
        }

        private void SetLightFamily()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                FontFamily = "Font Awesome 5 Pro-Light-300.otf#Font Awesome 5 Pro";
            }
            else
            {
                FontAttributes = FontAttributes.None;
                FontFamily = "Font Awesome 5 Pro";
            }
        }

        private void SetRegularFamily()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                FontFamily = "Font Awesome 5 Pro-Regular-400.otf#Font Awesome 5 Pro";
            }
            else
            {
                FontAttributes = FontAttributes.None;
                FontFamily = "Font Awesome 5 Pro";
            }
        }

        private void SetBrandFamily()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                FontFamily = "Font Awesome 5 Brands-Regular-400.otf#Font Awesome 5 Brands";
            }
            else
            {
                FontAttributes = FontAttributes.None;
                FontFamily = "Font Awesome 5 Brands";
            }
        }
    }
}
