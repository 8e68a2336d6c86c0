/*
 * A ViewCell with a bindable SelectedBackgroundColor that defaults to Color.Default. The cell only
 * stores the value and does nothing else with it.
 */
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Shared.Controllers
{
    public class ExtendedViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectedBackgroundColor), typeof(Color), typeof(ExtendedViewCell), Color.Default);

        public Color SelectedBackgroundColor
        {
            get => (Color) GetValue(SelectedBackgroundColorProperty);
            set => SetValue(SelectedBackgroundColorProperty, value);
        }
    }
}
