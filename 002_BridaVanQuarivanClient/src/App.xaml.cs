/*
 * Starts the app by choosing a start page by device idiom, wrapping it in a NavigationPage, and,
 * on Android only, initialising and registering push notifications. Static helpers let other pages
 * replace the application resource dictionary and restyle the status bar. Static strings hold
 * values shared across the app.
 */
using System.Collections.Generic;
using BridaVan.Quarivan.Client.Themes;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static string Name = "Quarivan";
        public static string OneSignalID = "ONESIGNAL_APP_ID";
        public static string SpanishShareLink = "https://share.example/Quarivan/ES";
        public static string EnglishShareLink = "https://share.example/Quarivan";
        public static string NoInternetErrorMessage = "Unable to resolve host";


        public App()
        {
            InitializeComponent();

            // Only phones get the curricula page; every other idiom, including tablets and
            // desktops, opens the tablet reading page.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                MainPage = new NavigationPage(new Phone.Curricula.MainPage());
            }
            else
            {
                MainPage = new NavigationPage(new Tablet.Reading.ReadingPage());
            }

            ((NavigationPage)MainPage).BarTextColor = Color.FromRgb(1, 1, 1);

            // Push setup runs only on Android, so other platforms never call into OneSignal from
            // here.
            if (Device.RuntimePlatform == Device.Android)
            {
                SetUpPushNotifications();
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        public static void ApplyTheme()
        {
            if (AppInfo.RequestedTheme == AppTheme.Dark)
            {
                Application.Current.Resources = new LightTheme();
            }
            else
            {
                Application.Current.Resources = new LightTheme();
            }
        }

        public static void SwitchToLightStatusBar()
        {
            // Both platform helpers are called whatever the running platform. The light variant
            // passes Selected.Color5 and true, and the dark one passes Color4 and false.
            var androidStatusBar = new AndroidStyleHelper();
            androidStatusBar.UpdateStatusBar(new RGBColor(RGBColor.Selected.Color5), true);

            var iosStatusBar = new iOSStatusBarHelper();
            iosStatusBar.UpdateStatusBar(true);
        }

        public static void SwitchToDarkStatusBar()
        {
            var androidStatusBar = new AndroidStyleHelper();
            androidStatusBar.UpdateStatusBar(new RGBColor(RGBColor.Selected.Color4), false);

            var iosStatusBar = new iOSStatusBarHelper();
            iosStatusBar.UpdateStatusBar(false);
        }

        public static void SetUpPushNotifications()
        {
            // Initialisation must finish with EndInit before registering. Automatic permission
            // prompting and in-app launch URLs are turned off, and notifications that arrive while
            // the app is in focus still appear as notifications.
            OneSignal.Current.StartInit(OneSignalID)
                .Settings(new Dictionary<string, bool>{
                    { "kOSSettingsKeyAutoPrompt", false },
                    { "kOSSettingsKeyInAppLaunchURL", false }
                }).InFocusDisplaying(OSInFocusDisplayOption.Notification)
                .EndInit();

            OneSignal.Current.RegisterForPushNotifications();
        }
    }
}
