/*
 * Start page where the user picks the language their university teaches in. Tapping either flag
 * button stores the choice through CurriculaService, switches the shared Texts to that language
 * and pushes a CoursesPage for it. Each time the page appears, it reads the saved setting and puts
 * that language's button in grid row 2, above the other button in row 4. The page binds to itself
 * for status-bar padding and font sizes, hides the navigation bar and swallows the back button.
 */
using System;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Curricula;
using BridaVan.Quarivan.Shared.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Phone.Curricula
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage
    {
        readonly CurriculaService _service;

        public MainPage()
        {
            InitializeComponent();
            MexicanFlag.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.MexicoFlag.png");
            USFlag.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.USFlag.png");
            NavigationPage.SetHasNavigationBar(this, false);
            // Binding to the page itself lets the XAML read StatusBarHeight and FontSize.
            BindingContext = this;
            var spanishUniversityTap = new TapGestureRecognizer();
            spanishUniversityTap.Tapped += SpanishUniversity_ButtonTapped;
            SpanishUniversityButton.GestureRecognizers.Add(spanishUniversityTap);
            var englishUniversityTap = new TapGestureRecognizer();
            englishUniversityTap.Tapped += EnglishUniversity_ButtonTapped;
            EnglishUniversityButton.GestureRecognizers.Add(englishUniversityTap);
            _service = new CurriculaService();
        }

        public double StatusBarHeight => Device.RuntimePlatform == Device.iOS ? 35 : 0;

        public FontSize FontSize => FontSize.Instance;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var androidHelper = new AndroidStyleHelper();
            androidHelper.UpdateStatusBar(new RGBColor(RGBColor.Selected.Color2), true);
            var iOSHelper = new iOSStatusBarHelper();
            iOSHelper.UpdateStatusBar(true);
            // Any saved value other than English, Spanish included, puts the Spanish button in row
            // 2, the upper slot.
            if (_service.GetUserSettings().TaughtIn == TaughtIn.English)
            {
                Grid.SetRow(SpanishUniversityButton, 4);
                Grid.SetRow(EnglishUniversityButton, 2);
            }
            else
            {
                Grid.SetRow(SpanishUniversityButton, 2);
                Grid.SetRow(EnglishUniversityButton, 4);
            }
        }

        async void SpanishUniversity_ButtonTapped(object sender, EventArgs e)
        {
            // Saving first means the next OnAppearing, after coming back from CoursesPage, lists
            // Spanish first.
            _service.SetTaughtIn(TaughtIn.Spanish);
            Texts.Text.Set(TaughtIn.Spanish);
            await Navigation.PushAsync(new CoursesPage(TaughtIn.Spanish));
        }

        async void EnglishUniversity_ButtonTapped(object sender, EventArgs e)
        {
            _service.SetTaughtIn(TaughtIn.English);
            Texts.Text.Set(TaughtIn.English);
            await Navigation.PushAsync(new CoursesPage(TaughtIn.English));
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the hardware back button neither pops
            // nor closes this page.
            return true;
        }
    }
}
