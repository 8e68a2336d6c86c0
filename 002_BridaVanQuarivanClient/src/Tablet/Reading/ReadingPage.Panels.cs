/*
 * Handlers for the reading page's overlay panels, language switch, chapter deletion, in-app
 * editing forms and the review and share prompts. Opening a panel first calls Background_Tapped,
 * which hides the navigation section and every control panel, so at most one panel is left open.
 * The Busy flag and the icons' opacity act as gates: handlers return early while Busy is set or
 * while an icon is dimmed below full opacity. The editing forms send their text fields to a new
 * ManagementService and report success or the exception text in an alert.
 */
using BridaVan.Quarivan.Client.Shared.Controllers;
using BridaVan.Quarivan.Client.Tablet.Reading.CellViewModels;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Management;
using BridaVan.Quarivan.Reading;
using BridaVan.Quarivan.Reading.Device;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Models;
using Plugin.StoreReview;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Tablet.Reading
{
	public partial class ReadingPage : ContentPage, IReadingServiceClient, IDeviceStoryPlayerClient
	{
        /// <summary>
        /// Opens the font size panel unless the page is busy or the icon is dimmed. Other panels
        /// are closed first.
        /// </summary>
        private void FontSizeButton_Tapped(object sender, EventArgs e)
        {
            if (Busy)
            {
                return;
            }

            // Opacity works as an enabled flag here; the language switch dims this icon to 0.5,
            // which makes taps return at this check.
            if (FontSizeButtonIcon.Opacity < 1)
            {
                return;
            }

            Background_Tapped(sender, e);
            FontSizeControls.IsVisible = true;
        }

        /// <summary>
        /// Same gating as the font size button, but for the speed panel.
        /// </summary>
        private void SpeedButton_Tapped(object sender, EventArgs e)
        {
            if (Busy)
            {
                return;
            }

            if (SpeedButtonIcon.Opacity < 1)
            {
                return;
            }

            Background_Tapped(sender, e);
            SpeedControls.IsVisible = true;
        }

        private void DismissSpeedControlButton_Tapped(object sender, EventArgs e)
        {
            SpeedControls.IsVisible = false;
        }

        private void DismissFontSizeControlButton_Tapped(object sender, EventArgs e)
        {
            FontSizeControls.IsVisible = false;
        }

        /// <summary>
        /// Used by both panel openers and by the language switch to reset the overlays before
        /// showing something new.
        /// </summary>
        private void Background_Tapped(object sender, EventArgs e)
        {
            HideNavigationSection();
            DismissControls();
        }

        /// <summary>
        /// The dismiss handlers ignore their arguments, so calling them directly with this and
        /// EventArgs.Empty only hides each panel.
        /// </summary>
        private void DismissControls()
        {
            DismissFontSizeControlButton_Tapped(this, EventArgs.Empty);
            DismissSpeedControlButton_Tapped(this, EventArgs.Empty);
            DismissShadowControlButton_Tapped(this, EventArgs.Empty);
        }

        /// <summary>
        /// Lets the reader switch the native language through an action sheet. Cancel, or picking
        /// the language already in use, leaves everything unchanged. Otherwise the texts, label,
        /// flag and logo are switched, the curricula service is told, and the reading area is
        /// reset.
        /// </summary>
        private async void NativeLanguageButton_Tapped(object sender, EventArgs e)
        {
            if (Busy)
            {
                return;
            }

            // These strings are both the sheet's button labels and the values compared against its
            // result, so they must stay identical in both places.
            var english = "I Speak English";
            var spanish = "Yo hablo español";
            var action = await DisplayActionSheet(App.Name, _text.Cancel, null, english, spanish);

            if (action == _text.Cancel)
            {
                return;
            }

            if (action == english && _taughtIn == TaughtIn.English)
            {
                return;
            }

            if (action == spanish && _taughtIn == TaughtIn.Spanish)
            {
                return;
            }

            if (action == spanish)
            {
                AmericanFlagButton.IsVisible = true;
                _taughtIn = TaughtIn.Spanish;
                Text.Set(_taughtIn);
                NativeLanguageLabel.Text = "Español";
                NativeLanguageImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.MexicoFlag.png");
                QuarivanImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.Quarivan-es.png");
                AmericanFlagButton.IsVisible = true;
            }

            if (action == english)
            {
                _taughtIn = TaughtIn.English;
                Text.Set(_taughtIn);
                NativeLanguageLabel.Text = "English";
                NativeLanguageImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.USFlag.png");
                QuarivanImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.Quarivan.png");
                AmericanFlagButton.IsVisible = false;
            }
            
            // The null-conditional call skips the notification when no curricula service is set.
            _curriculaService?.SetTaughtIn(_taughtIn);

            Background_Tapped(sender, e);

            // The dimmed icons make the play, speed and font size controls inactive through the
            // opacity checks in their handlers.
            PlayButtonIcon.Opacity = 0.5;
            SpeedButtonIcon.Opacity = 0.5;
            FontSizeButtonIcon.Opacity = 0.5;

            // Words and pictures from the page shown in the previous language are removed, and no
            // course stays highlighted.
            ParagraphWordsContent.Children.Clear();
            SidePicturesContent.Children.Clear();
            
            FrenchCourseHighlighter.IsVisible = false;
            LatinCourseHighlighter.IsVisible = false;
            EnglishCourseHighlighter.IsVisible = false;
            ItalianCourseHighlighter.IsVisible = false;
        }

        /// <summary>
        /// Deletes the chapter held by the tapped DownloadButton after the reader confirms. Nothing
        /// happens on UWP or when the sender is not a DownloadButton.
        /// </summary>
        private async void DownloadChapter_Tapped(object sender, EventArgs e)
        {
            if(DeviceInfo.Platform == DevicePlatform.UWP)
            {
                return;
            }
            var button = sender as DownloadButton;
            if(button == null)
            {
                return;
            }
            var chapter = button.Chapter;
            // The "~" in the confirmation text is replaced with the chapter title. Any answer
            // other than Yes stops here.
            if(await DisplayAlert(App.Name, _text.AreYouSureYouWantToDelete.Replace("~", chapter.Title), _text.Yes, _text.Cancel) == false)
            {
                return;
            }
            // Busy is true while Delete runs, so handlers that check Busy return early during that
            // time.
            Busy = true;
            _curriculaService.Delete(chapter);
            Busy = false;
            // The cell is matched by chapter Id, not by reference. If no cell matches, the
            // deletion still stands but no cell is updated.
            var chapterCellViewModel = ChapterCellViewModels.FirstOrDefault(x => x.Chapter.Id == chapter.Id);
            if(chapterCellViewModel == null)
            {
                return;
            }
            // Clearing the flag marks the cell's chapter as no longer downloaded.
            chapterCellViewModel.IsDownloaded = false;
        }

        /// <summary>
        /// Sends the tapped word's chapter Id and its StartsAt and EndsAt span to the management
        /// Override call. Any exception is shown in full in an alert.
        /// </summary>
        private async void SentenceButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await new ManagementService().Override(_tappedWord.ChapterId, _tappedWord.StartsAt, _tappedWord.EndsAt);
                await DisplayAlert(App.Name, "Success", "Okay");
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.Name, ex.ToString(), _text.Okay);
            }
        }

        private async void UpdateWordButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // All values are passed exactly as typed, as raw strings. If the text cannot be
                // used, the resulting exception reaches the catch below.
                await new ManagementService().UpdateWord(_tappedWord.Id, WordTargetTextBox.Text, WordNativeTextBox.Text, StartsAtTextBox.Text, EndsAtTextBox.Text, IndexTextBox.Text);
                await DisplayAlert(App.Name, "Success", "Okay");
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.Name, ex.ToString(), _text.Okay);
            }
        }

        private void CloseFormButton_Clicked(object sender, EventArgs e)
        {
            ReadingUpdateView.IsVisible = false;
        }

        /// <summary>
        /// Each platform button passes its own management method, its three entries and a setter
        /// that writes that platform's width and height fields.
        /// </summary>
        private async void UpdateTabletButton_Clicked(object sender, EventArgs e)
        {
            await UpdateIllustration(new ManagementService().UpdateTabletIllustration, IllustrationTabletTextBox, IllustrationTabletWidthTextBox, IllustrationTabletHeightTextBox,
                (width, height) => { _selectedIllustration.Tablet_Width = width; _selectedIllustration.Tablet_Height = height; });
        }

        private async void UpdateWindowsButton_Clicked(object sender, EventArgs e)
        {
            await UpdateIllustration(new ManagementService().UpdateWindowsIllustration, IllustrationWindowsTextBox, IllustrationWindowsWidthTextBox, IllustrationWindowsHeightTextBox,
                (width, height) => { _selectedIllustration.Windows_Width = width; _selectedIllustration.Windows_Height = height; });
        }

        private async void UpdateMacButton_Clicked(object sender, EventArgs e)
        {
            await UpdateIllustration(new ManagementService().UpdateMacIllustration, IllustrationMacTextBox, IllustrationMacWidthTextBox, IllustrationMacHeightTextBox,
                (width, height) => { _selectedIllustration.Mac_Width = width; _selectedIllustration.Mac_Height = height; });
        }

        /// <summary>
        /// Sends one platform's placement and size as typed; the local copy and the image are
        /// updated after the success alert, and a refused edit is shown in the error alert.
        /// </summary>
        private async Task UpdateIllustration(Func<Guid, string, string, string, string, Task> update, Entry placement, Entry width, Entry height, Action<double, double> setSize)
        {
            try
            {
                await update(_selectedIllustration.ID, IllustrationIndexTextBox.Text, placement.Text, width.Text, height.Text);
                await DisplayAlert(App.Name, "Success", _text.Okay);

                // The sizes are parsed only after the server call and the success alert. Text that
                // is empty or not a number throws here, so the error alert follows the success
                // alert and the local size and image stay unchanged.
                setSize(Convert.ToDouble(width.Text), Convert.ToDouble(height.Text));
                ResizeSelectedIllustration();
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.Name, ex.ToString(), _text.Okay);
            }
        }

        /// <summary>
        /// The size of the platform this runs on is applied to the tapped image; a size left at 0
        /// keeps the image's current one.
        /// </summary>
        private void ResizeSelectedIllustration()
        {
            // With width 300 and height 0, only WidthRequest is set to 300, and the image keeps
            // its current height request.
            if (_selectedIllustration.HasWidth())
            {
                _selectedCachedImage.WidthRequest = _selectedIllustration.GetWidth();
            }
            if (_selectedIllustration.HasHeight())
            {
                _selectedCachedImage.HeightRequest = _selectedIllustration.GetHeight();
            }
        }

        private void CloseIllustrationButton_Clicked(object sender, EventArgs e)
        {
            IllustrationUpdateView.IsVisible = false;
        }

        /// <summary>
        /// Asks the store to show its review dialog, then records that the reader agreed and fades
        /// the prompt out over 250 ms.
        /// </summary>
        private async void YesReviewButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                await CrossStoreReview.Current.RequestReview(false);

                _readingService.OnAgreedToRateApp();

                await ReviewGrid.FadeTo(0, 250);
                ReviewGrid.IsVisible = false;
            }
            catch (Exception ex)
            {
                // On any failure the page is popped and the error is sent to App Center crash
                // tracking.
                await Navigation.PopAsync(true);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shared by the review and share prompts' not-now buttons: both prompts are hidden.
        /// </summary>
        private async void NotNowButton_Tapped(object sender, EventArgs e)
        {
            // Only a visible grid is faded. Both grids are then hidden regardless of which one was
            // shown.
            if (ReviewGrid.IsVisible)
            {
                await ReviewGrid.FadeTo(0, 250);
            }
            if (ShareGrid.IsVisible)
            {
                await ShareGrid.FadeTo(0, 250);
            }
            ShareGrid.IsVisible = false;
            ReviewGrid.IsVisible = false;
        }

        /// <summary>
        /// Shares the app link that matches the course's language: the English link for English
        /// courses and the Spanish link for any other value.
        /// </summary>
        private async void YesShareButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                var uri = string.Empty;
                if (_course.TaughtIn == TaughtIn.English)
                {
                    uri = App.EnglishShareLink;
                }
                else
                {
                    uri = App.SpanishShareLink;
                }
                var message = new ShareTextRequest
                {
                    Uri = uri,
                    Title = _text.ShareLinkTitle.Replace("~", _course.Title)
                };
                await Share.RequestAsync(message);

                // The share prompt is faded and hidden only after the share request returns. A
                // failure pops the page, as it does for the review prompt.
                await ShareGrid.FadeTo(0, 250);
                ShareGrid.IsVisible = false;
            }
            catch (Exception ex)
            {
                await Navigation.PopAsync(true);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
