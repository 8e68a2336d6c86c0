using BridaVan.Quarivan.Client.Services;
using BridaVan.Quarivan.Client.Shared.Controllers;
using BridaVan.Quarivan.Client.Tablet.Base.Controllers;
using BridaVan.Quarivan.Client.Tablet.Main.Library;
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

        /// <summary>
        /// Builds each chapter row in code: a two-column grid with the title on the left and a
        /// fixed 65-unit column for the download button.
        /// </summary>
        private DataTemplate CreateChapterCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });

                // The tinted layer spans both columns and sits at 0.3 opacity, so the bound row
                // colour shows faintly behind the title and button.
                var background = new Grid { Opacity = 0.3 };
                Grid.SetColumn(background, 0);
                Grid.SetColumnSpan(background, 2);
                background.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                grid.Children.Add(background);

                var titleLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(14, 0, 12, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(titleLabel, 0);
                titleLabel.SetDynamicResource(Label.TextColorProperty, "ColorTwo");
                titleLabel.SetBinding(Label.TextProperty, "Title");
                // The binding path reaches FontSize.Eighteen through the cell view model's
                // FontSize property, so the row font size follows the shared FontSize instance.
                titleLabel.SetBinding(Label.FontSizeProperty, "FontSize.Eighteen");
                grid.Children.Add(titleLabel);

                // A 4-unit strip at the left edge of the title column, shown only while the row is
                // selected.
                var selectionMarker = new Grid
                {
                    WidthRequest = 4,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(selectionMarker, 0);
                selectionMarker.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
                selectionMarker.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorTwo");
                grid.Children.Add(selectionMarker);

                var downloadButton = new DownloadButton
                {
                    StyleId = "DownloadButton",
                    IconHorizontalLayout = LayoutOptions.Center,
                    IconVerticalLayout = LayoutOptions.Center
                };
                Grid.SetRow(downloadButton, 0);
                Grid.SetColumn(downloadButton, 1);
                downloadButton.SetBinding(DownloadButton.ChapterProperty, "Chapter");
                downloadButton.SetValue(DownloadButton.IconColorProperty, "#FBB03B");
                // The button is visible only for chapters marked as downloaded.
                downloadButton.SetBinding(VisualElement.IsVisibleProperty, "IsDownloaded");
                var downloadTap = new TapGestureRecognizer();
                downloadTap.Tapped += DownloadChapter_Tapped;
                downloadButton.GestureRecognizers.Add(downloadTap);
                grid.Children.Add(downloadButton);

                var cell = new ExtendedViewCell();
                // The button is registered under the same name as its StyleId in a name scope
                // owned by the cell, so it can be looked up by name from the cell later.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("DownloadButton", downloadButton);
                // A transparent selected colour leaves the selection look to the bound background
                // and marker.
                cell.SetValue(ExtendedViewCell.SelectedBackgroundColorProperty, Color.Transparent);
                cell.View = grid;
                return cell;
            });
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
