/*
 * Renders the current story paragraph by paragraph on a repeating UI timer, then fetches a fresh
 * copy of the story once on a background thread and renders again if it arrives. The page's Busy
 * flag blocks play and shadowing while paragraphs load or fonts change, and those controls
 * otherwise delegate to the reading service. When the story ends, the page asks for a store review
 * or, if the user already agreed to rate, offers a share link. Tapping an illustration opens an
 * editor that sends its phone size fields to the management service and applies them to the tapped
 * image. _words, _pictures, _wordViews, _numberOfParagraphs and _didDownloadStory are shared
 * across these steps.
 */
using BridaVan.Quarivan.Client.Shared.Views.Reading;
using BridaVan.Quarivan.Management;
using BridaVan.Quarivan.Reading;
using BridaVan.Quarivan.Reading.Device;
using BridaVan.Quarivan.Reading.ExtensionMethods;
using BridaVan.Quarivan.Reading.Models;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.Shared.Models;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Crashes;
using Plugin.StoreReview;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Phone.Reading
{
    public partial class ReadingPage : ContentPage, IReadingServiceClient, IDeviceStoryPlayerClient
    {
        void DisplayStory()
        {
            // A new empty list is set here, so the font size handler only resizes views added
            // after this display starts.
            _wordViews = new List<WordView>();
            _numberOfParagraphs = _words.NumberOfParagraphs();
            IsLoading = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadingProgress = 0;
                ParagraphWordsContent.Children.Clear();
                Busy = true;

                // The timer repeats every 250 ms for as long as AddParagraph returns true, so
                // paragraphs appear one tick at a time instead of in one long layout pass.
                Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                {
                    if (AddParagraph())
                        return true;

                    // With zero paragraphs the loading state stays on and the controller stays
                    // hidden until a download supplies words.
                    if (_numberOfParagraphs > 0)
                    {
                        IsLoading = false;
                        Busy = false;

                        if (!Controller.IsVisible)
                        {
                            Controller.IsVisible = true;

                            Controller.TranslateTo(0, 0, 250, Easing.BounceOut);
                        }
                    }

                    // DownloadReadingStory calls DisplayStory again after a successful download,
                    // so this flag is what stops that second pass from starting another download
                    // and looping.
                    if (_didDownloadStory)
                        return false;

                    _didDownloadStory = true;

                    DownloadReadingStory();
                    return false;
                });
            });
        }

        void DownloadReadingStory()
        {
            var thread = new Thread(async () =>
            {
                try
                {
                    // The chapter is captured before the await so that a result arriving after the
                    // user has switched chapters is dropped instead of replacing the new chapter's
                    // words.
                    var chapter = _chapter;

                    var storyDownload = await _readingService.Download(false);

                    // A download with null words changes nothing, and the story already on screen
                    // stays as it is.
                    if (storyDownload.words != null)
                    {
                        if (chapter.Id != _chapter.Id)
                            return;

                        _words = storyDownload.words;
                        _pictures = storyDownload.pictures;

                        DisplayStory();
                    }
                }
                catch (Exception e)
                {
                    Busy = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // If the device is offline and paragraphs are already showing, the error
                        // is silent. The alert only appears when there is nothing to read.
                        if (e.Message.Contains(App.NoInternetErrorMessage))
                        {
                            if (_numberOfParagraphs > 0) return;
                            await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Okay);
                        }
                        else
                        {
                            // Other failures are always tracked, but they are only shown to the
                            // user when no paragraph has been rendered.
                            e.TrackError("Chapter", _chapter);
                            if (_numberOfParagraphs < 1)
                                await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay);
                        }
                    });
                }
            });

            thread.Start();
        }

        void PlayButton_Tapped(object sender, EventArgs e)
        {
            if (Busy) return;

            // A tapped word takes precedence over the speed slider. Clearing it afterwards means
            // the next tap on play without a new word selection uses the slider speed.
            if (_tappedWord != null)
            {
                _readingService?.PlayStoryFrom(_tappedWord);
            }
            else
            {
                _readingService?.Play(SpeedSlider.Value);
            }
            _tappedWord = null;
        }

        /// <summary>
        /// Shadowing replaces the speed, play and pause controls with the shadow slider and end
        /// button. EndShadowButton_Tapped restores exactly the opposite visibility.
        /// </summary>
        void StartShadowButton_Tapped(object sender, EventArgs e)
        {
            if (Busy) return;
            _readingService?.StartShadowing(_words, ShadowSlider.Value);
            SpeedControls.IsVisible = false;
            ShadowControls.IsVisible = true;
            EndShadowButton.IsVisible = true;
            PauseButton.IsVisible = false;
            PlayButton.IsVisible = false;
        }

        void EndShadowButton_Tapped(object sender, EventArgs e)
        {
            _readingService?.StopShadowing();
            SpeedControls.IsVisible = true;
            ShadowControls.IsVisible = false;
            EndShadowButton.IsVisible = false;
            PauseButton.IsVisible = true;
            PlayButton.IsVisible = true;
        }

        void PauseButton_Tapped(object sender, EventArgs e)
        {
            _readingService?.Pause();
        }

        public void OnDidDownload(Chapter chapter)
        {

        }

        void SpeedSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            _readingService.SetSpeed(e.NewValue);
        }

        /// <summary>
        /// The first change schedules one timer, and later changes inside the delay only update
        /// _newFontSize. For example, values 14, 16 and 18 arriving within 100 ms on iOS produce a
        /// single pass that applies 18.
        /// </summary>
        void FontSizeSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            _newFontSize = e.NewValue;
            if (_willChangeFontSize) return;
            Busy = true;
            _willChangeFontSize = true;
            var delay = TimeSpan.FromMilliseconds(100);
            if (DeviceInfo.Platform != DevicePlatform.iOS)
                delay = TimeSpan.FromMilliseconds(250);

            Device.StartTimer(delay, () =>
            {
                // The flag is cleared before applying, so a change that arrives during this pass
                // schedules a new timer rather than being lost.
                _willChangeFontSize = false;
                foreach (var wordView in _wordViews)
                {
                    wordView.SetFont(_newFontSize);
                }
                _readingService?.FontSizeChanged(_newFontSize);
                Busy = false;
                return false;
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // The service is released before the base handler decides whether the page actually
            // closes.
            OnExit();
            return base.OnBackButtonPressed();
        }

        void OnExit()
        {
            try
            {
                // Both steps share one try block, so if Dispose throws, the screen keep-on setting
                // is left as it was and leaving the page still proceeds.
                _readingService.Dispose();
                DeviceDisplay.KeepScreenOn = false;
            }
            catch { }
        }

        public async void StoryEnded()
        {
            // A user who already agreed to rate is asked to share instead. In both prompt texts,
            // "~" is replaced with the course title.
            if (_readingService.DidAgreeToRateApp())
            {
                ShareLabel.Text = _text.AskToShare.Replace("~", _course.Title.ToString());
                YesShareButtonLabel.Text = _text.Share;
                NotNowShareButtonLabel.Text = _text.NotNow;
                ShareGrid.IsVisible = true;
                await ShareGrid.FadeTo(1, 250);//showing

            }
            else
            {
                ReviewLabel.Text = _text.AskForReview;
                YesReviewButtonLabel.Text = _text.Yes;
                NotNowReviewButtonLabel.Text = _text.NotNow;
                ReviewGrid.IsVisible = true;
                await ReviewGrid.FadeTo(1, 250);

            }
        }

        async void YesReviewButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Agreement is recorded only when the review request returns without throwing. A
                // failure leaves the page, tracks the error and shows no review prompt again.
                await CrossStoreReview.Current.RequestReview(false);
                _readingService.OnAgreedToRateApp();

                await ReviewGrid.FadeTo(0, 250);
                ReviewGrid.IsVisible = false;
            }
            catch (Exception error)
            {
                OnExit();
                await Navigation.PopAsync(true);
                Crashes.TrackError(error);
            }

        }

        async void YesShareButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                string link = string.Empty;

                // Any course not taught in English gets the Spanish link.
                if (_course.TaughtIn == TaughtIn.English)
                {
                    link = App.EnglishShareLink;
                }
                else
                {
                    link = App.SpanishShareLink;
                }

                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = link,
                    Title = _text.ShareLinkTitle.Replace("~", _course.Title.ToString())
                });

                await ShareGrid.FadeTo(0, 250);
                ShareGrid.IsVisible = false;
            }
            catch (Exception error)
            {
                OnExit();
                await Navigation.PopAsync(true);
                Crashes.TrackError(error);
            }
        }

        async void UpdatePhoneButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var managementService = new ManagementService();
                // The raw text box values are sent to the server; the local copy is updated only
                // after the success alert, so a refused edit or a conversion failure below leaves
                // the image sizes unchanged and is shown in the error alert.
                await managementService.UpdatePhoneIllustration(_selectedIllustration.ID, IllustrationIndexTextBox.Text, IllustrationPhoneTextBox.Text, IllustrationPhoneWidthTextBox.Text, IllustrationPhoneHeightTextBox.Text);

                await DisplayAlert(App.Name, "Success", _text.Okay);

                _selectedIllustration.Phone_Width = Convert.ToDouble(IllustrationPhoneWidthTextBox.Text);
                _selectedIllustration.Phone_Height = Convert.ToDouble(IllustrationPhoneHeightTextBox.Text);

                // The on-screen image is resized only for the dimensions the illustration reports
                // as set.
                if (_selectedIllustration.HasWidth())
                    _selectedCachedImage.WidthRequest = _selectedIllustration.GetWidth();
                if (_selectedIllustration.HasHeight())
                    _selectedCachedImage.HeightRequest = _selectedIllustration.GetHeight();

            }
            catch (Exception x)
            {
                await DisplayAlert(App.Name, x.ToString(), _text.Okay);
            }
        }

        void CloseIllustrationButton_Clicked(object sender, EventArgs e)
        {
            IllustrationUpdateView.IsVisible = false;
        }

        void Illustration_Tapped(object sender, EventArgs e)
        {
            _selectedCachedImage = sender as CachedImage;

            if (_selectedCachedImage == null) return;

            // The picture is matched by its file name being a suffix of the image source text. The
            // first match in _pictures wins, and if no picture matches, no editor is shown.
            _selectedIllustration = _pictures.FirstOrDefault(x => _selectedCachedImage.Source.ToString().EndsWith(x.File));

            if (_selectedIllustration == null) return;

            IllustrationFileTextBox.Text = _selectedIllustration.File;
            IllustrationIndexTextBox.Text = _selectedIllustration.Index.ToString();
            IllustrationPhoneTextBox.Text = _selectedIllustration.Phone;
            IllustrationPhoneWidthTextBox.Text = _selectedIllustration.Phone_Width.ToString();
            IllustrationPhoneHeightTextBox.Text = _selectedIllustration.Phone_Height.ToString();

            // The editor becomes visible only after every field holds the selected illustration's
            // current values, so the update button sends these values unless they are edited.
            IllustrationUpdateView.IsVisible = true;
        }
    }
}
