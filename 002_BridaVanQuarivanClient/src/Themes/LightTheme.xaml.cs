/*
 * A resource dictionary whose entries come from its paired XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Themes
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class LightTheme : ResourceDictionary
  {
    /// <summary>
    /// InitializeComponent loads the resources declared in the XAML into this dictionary.
    /// </summary>
    public LightTheme() => InitializeComponent();
  }
}
