// Out of the build (see the csproj and the README): members of ReadingPage.Constructor.cs that
// come from another version of the app. They register with xControls and a userProfileView and
// answer IDeviceStoryPlayer callbacks with a currentTitle, none of which exist in this app, and
// nothing here calls them.
using BridaVan.Quarivan.Client.Shared.Controllers;
using BridaVan.Quarivan.Client.Tablet.Reading.CellViewModels;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Reading;
using BridaVan.Quarivan.Reading.Device;
using BridaVan.Quarivan.Shared.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Tablet.Reading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadingPage : ContentPage, IReadingServiceClient, IDeviceStoryPlayerClient
    {
        private double _navigationBarHeight;

        public ReadingPage()
        {
            InitializeComponent();

            // Reads the Android action bar height through the platform-specific API; the value is
            // kept in a double field, so the float cast only narrows precision.
            _navigationBarHeight = (float)On<Xamarin.Forms.PlatformConfiguration.Android>().GetActionBarHeight();

            // The page registers itself with both the story player and the reading service so it
            // receives chapter and content callbacks; nothing shown here removes it again.
            var deviceStory = xControls.Instance.DeviceStory;
            deviceStory.AddClient(this);

            var readingService = xControls.Instance.ReadingService;
            readingService.AddClient(this);

            // Choosing another user profile reruns Init, so the page reloads for that profile.
            userProfileView.UserProfileSelected += UserProfileView_UserProfileSelected;
        }

        private void UserProfileView_UserProfileSelected(object sender, EventArgs e)
        {
            Init();
        }

        #region IReadingServiceClient

        public void OnChapterChanged(IDeviceStoryPlayer deviceStoryPlayer)
        {

            // Callbacks may come from a background thread, so the label is updated on the UI
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                currentTitle.Text = deviceStoryPlayer.CurrentChapter.Title;
            });
        }

        /// <summary>
        /// The remaining client callbacks are not used by this page and finish at once.
        /// </summary>
        public Task OnMemeUpdated(IDeviceStoryPlayer deviceStory)
        {
            return Task.CompletedTask;
        }

        public Task OnSkillUpdated(IDeviceStoryPlayer deviceStory)
        {
            return Task.CompletedTask;
        }

        public Task OnSoundUpdated(IDeviceStoryPlayer deviceStory)
        {
            return Task.CompletedTask;
        }

        public Task OnStickerUpdated(IDeviceStoryPlayer deviceStory)
        {
            return Task.CompletedTask;
        }

        public Task OnIsPlayingChanged(IDeviceStoryPlayer deviceStory)
        {
            return Task.CompletedTask;
        }

        #endregion
    }
}
