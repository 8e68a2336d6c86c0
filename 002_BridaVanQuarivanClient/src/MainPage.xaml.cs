/*
 * Code-behind for a XAML page whose only work is loading its compiled markup when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
