/*
 * Lets the user pick a target language and opens a ChaptersPage for a Course built from that
 * language and the teaching language given at construction. The constructor attaches a tap
 * recognizer to each button, hides the English option when the teaching language is English, and
 * binds the page to itself so the XAML can read StatusBarHeight, FontSize and Icons. OnAppearing
 * restyles the status bar each time the page is shown.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Client.Phone.PlayLists;

namespace BridaVan.Quarivan.Client.Phone.Curricula
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoursesPage : ContentPage
    {
        /// <summary>
        /// Teaching language passed to the constructor; it is paired with the tapped target
        /// language in every Course this page creates.
        /// </summary>
        private readonly TaughtIn _taughtIn;

        /// <summary>
        /// Top padding in device units: 35 on iOS and 0 on every other platform.
        /// </summary>
        public double StatusBarHeight => Device.RuntimePlatform == Device.iOS ? 35 : 0;

        public FontSize FontSize { get { return FontSize.Instance; } }
        public Icons Icons { get; private set; }

        public CoursesPage(TaughtIn taughtIn)
        {
            InitializeComponent();

            _taughtIn = taughtIn;

            // The navigation bar is hidden, so on iOS the BackButton below is the page's own way
            // to pop itself.
            NavigationPage.SetHasNavigationBar(this, false);

            Title = App.Name;

            this.Icons = new Icons();

            var backButtonTap = new TapGestureRecognizer();
            backButtonTap.Tapped += (sender, e) =>
            {
                Navigation.PopAsync();
            };
            BackButton.GestureRecognizers.Add(backButtonTap);

            BackButton.IsVisible = Device.RuntimePlatform == Device.iOS;

            RomaImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.Roma.png");
            NewYorkImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.NewYork.png");
            ParisImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.Paris.png");
            ItalyImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.Roma.png");

            // For English-taught courses the titles get English names and the English course is
            // hidden; for any other value the XAML titles stay and English remains selectable.
            if (taughtIn == TaughtIn.English)
            {
                LatinTitle.Text = "Latin";
                FrenchTitle.Text = "French";
                ItalyTitle.Text = "Italian";
                EnglishButton.IsVisible = false;
            }

            // Set after Icons is assigned, so bindings read a non-null Icons when they are first
            // evaluated.
            BindingContext = this;

            var latinTap = new TapGestureRecognizer();
            latinTap.Tapped += LatinButton_Tapped;
            LatinButton.GestureRecognizers.Add(latinTap);

            var inglesTap = new TapGestureRecognizer();
            inglesTap.Tapped += InglesButton_Tapped;
            EnglishButton.GestureRecognizers.Add(inglesTap);

            var frenchTap = new TapGestureRecognizer();
            frenchTap.Tapped += FrenchButton_Tapped;
            FrenchButton.GestureRecognizers.Add(frenchTap);

            var italianTap = new TapGestureRecognizer();
            italianTap.Tapped += ItalianButton_Tapped;
            ItalianButton.GestureRecognizers.Add(italianTap);

            var playlistTap = new TapGestureRecognizer();
            playlistTap.Tapped += PlayListButton_Tapped;
            PlayListButton.GestureRecognizers.Add(playlistTap);
        }

        private async void PlayListButton_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PlayListPage(), true);
        }

        protected override void OnAppearing()
        {
            // This runs on every appearance, including a return from a pushed page, so the status
            // bar style is reapplied each time the page comes back into view.
            base.OnAppearing();

            // Both helpers are called on every platform.
            var androidStyleHelper = new AndroidStyleHelper();
            androidStyleHelper.UpdateStatusBar(new RGBColor(RGBColor.Selected.Color2), true);

            var iOSStatusBarHelper = new iOSStatusBarHelper();
            iOSStatusBarHelper.UpdateStatusBar(true);
        }

        /// <summary>
        /// Each language handler builds a Course from its own TargetLanguage plus _taughtIn and
        /// pushes an animated ChaptersPage for it.
        /// </summary>
        private async void LatinButton_Tapped(object sender, EventArgs e)
        {
            var course = new Course(TargetLanguage.Latin, _taughtIn);
            await Navigation.PushAsync(new ChaptersPage(course), true);
        }

        private async void FrenchButton_Tapped(object sender, EventArgs e)
        {
            var course = new Course(TargetLanguage.French, _taughtIn);
            await Navigation.PushAsync(new ChaptersPage(course), true);
        }

        private async void ItalianButton_Tapped(object sender, EventArgs e)
        {
            var course = new Course(TargetLanguage.Italian, _taughtIn);
            await Navigation.PushAsync(new ChaptersPage(course), true);
        }

        private async void InglesButton_Tapped(object sender, EventArgs e)
        {
            var course = new Course(TargetLanguage.English, _taughtIn);
            await Navigation.PushAsync(new ChaptersPage(course), true);
        }
    }
}
