/*
 * Builds and drives the story pane of the reading page. Choosing a chapter resets the controls and
 * starts a background thread that creates a reading service, loads its stored settings, words and
 * illustrations, and passes them to DisplayStory. DisplayStory then adds one paragraph per timer
 * tick through AddParagraph and reports loading progress. Once the last paragraph is in, the
 * controls are enabled and DownloadReadingStory asks the service for fresh content, which is
 * redisplayed only if the same chapter is still selected. Shared fields such as _words, _pictures,
 * _paragraph, _chapter and Busy carry state between these steps across threads, and the remaining
 * handlers pass taps and slider changes to the reading service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BridaVan.Quarivan.Client.Shared.Views.Reading;
using BridaVan.Quarivan.Client.Tablet.Reading.CellViewModels;
using BridaVan.Quarivan.Reading;
using BridaVan.Quarivan.Reading.Device;
using BridaVan.Quarivan.Reading.ExtensionMethods;
using BridaVan.Quarivan.Reading.Models;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.Shared.Models;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Tablet.Reading
{
    public partial class ReadingPage : ContentPage, IReadingServiceClient, IDeviceStoryPlayerClient
    {
        #region Methods

        /// <summary>
        /// Adds the next paragraph's views and returns true. When no word belongs to the new
        /// paragraph number, it resets _paragraph to 0 and returns false, which is how the timer in
        /// DisplayStory learns the story is complete. Paragraph 1 also gets the chapter title above
        /// its centered pictures and an author line below them.
        /// </summary>
        bool AddParagraph()
        {
            _paragraph++;

            // This is the bottom margin of the word block. Any centered picture sets it to 0, so a
            // paragraph with inline illustrations gets no extra gap after its words.
            var exitSpacing = 30;

            if (_paragraph == 1)
            {
                var title = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 12, 0, 12),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Text = _chapter.Title,
                    TextColor = Color.FromHex("#1A3248"),
                    FontSize = FontSize.ThirtyTwo,
                };

                ParagraphWordsContent.Children.Add(title);
            }

            var pictureCenterPlacements = new List<Illustration>();

            // Placement is read from the illustration's column for the current platform: Mac on
            // macOS, Windows on UWP, and Tablet on every other platform. Only entries marked
            // "Center" whose Index equals the current paragraph are shown inline here.
            if(DeviceInfo.Platform == DevicePlatform.macOS)
            {
                pictureCenterPlacements = _pictures.Where(x => x.Mac == "Center" && x.Index == _paragraph).ToList();
            }
            else if(DeviceInfo.Platform == DevicePlatform.UWP)
            {
                pictureCenterPlacements = _pictures.Where(x => x.Windows == "Center" && x.Index == _paragraph).ToList();
            }
            else
            {
                pictureCenterPlacements = _pictures.Where(x => x.Tablet == "Center" && x.Index == _paragraph).ToList();
            }

            foreach (var picture in pictureCenterPlacements)
            {
                exitSpacing = 0;

                // GetUri gives a local file name, used for both placeholders, and a remote name
                // that becomes the source. The local copy therefore shows while the remote image
                // loads and if loading fails, with no retries.
                var uri = _readingService.GetUri(picture);

                var cachedImage = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 20),
                    CacheDuration = TimeSpan.FromDays(365),
                    DownsampleToViewSize = false,
                    RetryCount = 0,
                    RetryDelay = 250,
                    BitmapOptimizations = false,
                    LoadingPlaceholder = ImageSource.FromFile(uri.localFileName),
                    ErrorPlaceholder = ImageSource.FromFile(uri.localFileName),
                    Source = ImageSource.FromUri(new Uri(uri.remoteFileName)),
                };

                // Size requests are set only when the illustration carries them; otherwise the
                // image keeps the layout's own sizing.
                if (picture.HasWidth())
                {
                    cachedImage.WidthRequest = picture.GetWidth();
                }

                if (picture.HasHeight())
                {
                    cachedImage.HeightRequest = picture.GetHeight();
                }

                // Tapping an inline picture fills and opens the illustration editor through
                // Illustration_Tapped.
                var illustrationTapGestureRecognizer = new TapGestureRecognizer();
                illustrationTapGestureRecognizer.Tapped += Illustration_Tapped;
                cachedImage.GestureRecognizers.Add(illustrationTapGestureRecognizer);

                ParagraphWordsContent.Children.Add(cachedImage);
            }            

            if (_paragraph == 1)
            {
                var authorLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.FromHex("#1A3248"),
                    FontSize = FontSize.Sixteen,
                    Margin = new Thickness(0, 12, 0, 24),
                };

                // The author line uses the English text only for English teaching and the other
                // text for every other TaughtIn value.
                if (_taughtIn == TaughtIn.English)
                {
                    authorLabel.Text = "By Elena R. Castillo";
                }
                else
                {
                    authorLabel.Text = "Por Elena R. Castillo";
                }

                ParagraphWordsContent.Children.Add(authorLabel);
            }

            // Words flow left to right and wrap into rows. Each row is aligned on its bottom edge,
            // so words of different heights sit on a common line.
            var wordsContainer = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                AlignItems = FlexAlignItems.End,
                AlignContent = FlexAlignContent.End,
                VerticalOptions = LayoutOptions.Start,
                Direction = FlexDirection.Row,
                FlowDirection = FlowDirection.LeftToRight,
                Margin = new Thickness(0, 0, 0, exitSpacing),
                Background = null,
                BackgroundColor = Color.Transparent,
            };

            Grid.SetColumn(wordsContainer, 0);
            Grid.SetColumnSpan(wordsContainer, 3);

            var wordViews = new List<WordView>();

            // Example: if the words cover paragraphs 1 to 3, the fourth call moves _paragraph to
            // 4, finds nothing, resets it to 0 and returns false.
            var paragraphWords = _words.Where(x => x.Paragraph == _paragraph).ToList();

            if (!paragraphWords.Any())
            {
                _paragraph = 0;
                return false;
            }

            foreach (var word in paragraphWords)
            {
                // Each view gets the current font slider size and a command back to
                // WordView_SingleTap. It is also kept in _wordViews so that later font size
                // changes reach it.
                var view = new WordView(word, FontSizeSlider.Value, new Command(WordView_SingleTap));
                wordViews.Add(view);
                _wordViews.Add(view);
            }

            // Views are sorted by start time and then by index before insertion, so the on-screen
            // order follows the timing rather than the order in _words. Progress is paragraphs
            // added over the total, for example 3 of 12 gives 0.25. The conversion to double
            // avoids integer division, which would give 0 until the end.
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var view in wordViews.OrderBy(x => x.Word.StartsAt).ThenBy(x => x.Word.Index))
                {
                    wordsContainer.Children.Add(view);
                }

                ParagraphWordsContent.Children.Add(wordsContainer);

                LoadingProgress = _paragraph / Convert.ToDouble(_numberOfParagraphs);
            });

            return true;
        }

        /// <summary>
        /// Taps are ignored while the page is busy, loading or already pronouncing, so only one
        /// pronunciation runs at a time. The tapped word is kept in _tappedWord, and
        /// PlayButton_Tapped uses it as the starting point of the next playback.
        /// </summary>
        async void WordView_SingleTap(object sender)
        {
            if (Busy) { return; }

            if (IsLoading) { return; }

            if (_isPronouncing) { return; }

            if (!(sender is WordView wordView)) { return; }

            _isPronouncing = true;

            _tappedWord = wordView.Word;

            await _readingService.Pronounce(wordView.Word);

            _isPronouncing = false;
        }

        /// <summary>
        /// Passes the new multiplier straight to the service. Changes that arrive before any
        /// service exists are dropped.
        /// </summary>
        void ShadowSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if(_readingService == null)
            {
                return;
            }

            _readingService.ShadowMultiplier = e.NewValue;
        }

        void ChaptersListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is ChapterCellViewModel cellViewModel)) { return; }

            // Clearing the selection lets the same row be chosen again later.
            ChapterListView.SelectedItem = null;

            // A chapter not flagged for reading shows a coming-soon alert and leaves the current
            // story and selection untouched.
            if (!cellViewModel.Chapter.Reading)
            {
                DisplayAlert(App.Name, _text.ComingSoon, _text.Cancel);
                return;
            }

            // At most one row carries the selection mark; it moves from the previous row to this
            // one.
            var existingChapterCellViewModel = ChapterCellViewModels.FirstOrDefault(x => x.IsSelected);

            if (existingChapterCellViewModel != null) { existingChapterCellViewModel.IsSelected = false; }

            cellViewModel.IsSelected = true;

            _chapter = cellViewModel.Chapter;

            PlayButton.IsVisible = true;
            // An opacity of 0.5 is the disabled state that PlayButton_Tapped checks. The play,
            // speed and font icons stay dimmed until DisplayStory finishes and sets them back to
            // 1.
            PlayButtonIcon.Opacity = 0.5;

            PauseButton.IsVisible = false;

            ShowShadowControlsButton.IsVisible = false;

            ShadowControls.IsVisible = false;

            SpeedButtonIcon.Opacity = 0.5;

            FontSizeButtonIcon.Opacity = 0.5;

            HideNavigationSection();

            GetReadingStory();

            HighlightCourse();
        }

        /// <summary>
        /// The outgoing service's settings are saved and that service disposed before its
        /// replacement is created. Busy stays true until the paragraph timer in DisplayStory
        /// completes.
        /// </summary>
        void GetReadingStory()
        {
            Busy = true;

            SaveReadingSettings();            

            _readingService?.Dispose();

            // The service and the story are loaded on a background thread. The handler is detached
            // while the slider is set, on the main thread, from stored settings, so the stored value
            // is not written back as a user change.
            var thread = new Thread(() =>
            {
                _readingService = new ReadingService(_course, _chapter, this);

                _storySettings = _readingService.GetStorySettings();

                Device.BeginInvokeOnMainThread(() =>
                {
                    ShadowSlider.ValueChanged -= ShadowSlider_ValueChanged;
                    ShadowSlider.Value = _storySettings.ShadowMultiplier;
                    ShadowSlider.ValueChanged += ShadowSlider_ValueChanged;
                });

                // Words and pictures are stored in the shared fields first, because DisplayStory
                // and DisplaySideImages both read _words and _pictures.
                var tuple = _readingService.Get();

                _words = tuple.words;
                _pictures = tuple.pictures;
                DisplayStory();
                DisplaySideImages();
            });
            thread.Start();
        }

        /// <summary>
        /// Settings are written only when a service exists, since _storySettings is filled from
        /// one. On the first chapter selection nothing is saved.
        /// </summary>
        void SaveReadingSettings()
        {
            if (_readingService != null)
            {
                _storySettings.ShadowMultiplier = ShadowSlider.Value;
                _readingService.UpdateSettings(_storySettings);
            }
        }

        /// <summary>
        /// Pauses playback and clears the tapped word and _lastStartsAt, so the next Play tap does
        /// not start from an earlier tap. If the user already agreed to rate the app, a share
        /// prompt appears with "~" in its text replaced by the course title; otherwise a review
        /// prompt appears. Either grid is made visible before it fades in over 250 ms.
        /// </summary>
        public async void StoryEnded()
        {
            _readingService.Pause();

            _tappedWord = null;
            _lastStartsAt = default(TimeSpan);

            var didAgree = _readingService.DidAgreeToRateApp();

            if (didAgree)
            {
                ShareLabel.Text = _text.AskToShare.Replace("~", _course.Title.ToString());
                YesShareButtonLabel.Text = _text.Share;
                NotNowShareButtonLabel.Text = _text.NotNow;
                ShareGrid.IsVisible = true;
                await ShareGrid.FadeTo(1, 250);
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

        /// <summary>
        /// Every highlighter is hidden first, then only the one matching the course's target
        /// language is shown. A language other than these four leaves all of them hidden.
        /// </summary>
        void HighlightCourse()
        {
            FrenchCourseHighlighter.IsVisible = false;
            EnglishCourseHighlighter.IsVisible = false;
            LatinCourseHighlighter.IsVisible = false;
            ItalianCourseHighlighter.IsVisible = false;

            if(_course.TargetLanguage == TargetLanguage.English)
            {
                EnglishCourseHighlighter.IsVisible = true;
            }

            if (_course.TargetLanguage == TargetLanguage.French)
            {
                FrenchCourseHighlighter.IsVisible = true;
            }

            if (_course.TargetLanguage == TargetLanguage.Latin)
            {
                LatinCourseHighlighter.IsVisible = true;
            }

            if (_course.TargetLanguage == TargetLanguage.Italian)
            {
                ItalianCourseHighlighter.IsVisible = true;
            }
        }

        /// <summary>
        /// Side pictures are those marked "Side" for the current platform, ordered by Index, each
        /// in its own star-height row of SidePicturesContent. For example, three pictures produce
        /// rows 0, 1 and 2, each a third of the height. DisplayStory queues its clearing of this
        /// grid before this work is queued, so the pictures go into an emptied grid.
        /// </summary>
        void DisplaySideImages()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var pictureSidePlacements = new List<Illustration>();

                if (DeviceInfo.Platform == DevicePlatform.macOS)
                {
                    pictureSidePlacements = _pictures.Where(x => x.Mac == "Side").OrderBy(x => x.Index).ToList();
                }
                else if (DeviceInfo.Platform == DevicePlatform.UWP)
                {
                    pictureSidePlacements = _pictures.Where(x => x.Windows == "Side").OrderBy(x => x.Index).ToList();
                }
                else
                {
                    pictureSidePlacements = _pictures.Where(x => x.Tablet == "Side").OrderBy(x => x.Index).ToList();
                }

                var rowDefinitions = new RowDefinitionCollection();
                var row = 0;

                foreach (var picture in pictureSidePlacements)
                {
                    var uri = _readingService.GetUri(picture);

                    var cachedImage = new CachedImage
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(12, 0),
                        CacheDuration = TimeSpan.FromDays(365),
                        DownsampleToViewSize = false,
                        RetryCount = 0,
                        RetryDelay = 250,
                        BitmapOptimizations = false,
                        LoadingPlaceholder = ImageSource.FromFile(uri.localFileName),
                        ErrorPlaceholder = ImageSource.FromFile(uri.localFileName),
                        Source = ImageSource.FromUri(new Uri(uri.remoteFileName)),
                    };

                    if (picture.HasWidth())
                    {
                        cachedImage.WidthRequest = picture.GetWidth();
                    }

                    if (picture.HasHeight())
                    {
                        cachedImage.HeightRequest = picture.GetHeight();
                    }

                    var illustrationTapGestureRecognizer = new TapGestureRecognizer();
                    illustrationTapGestureRecognizer.Tapped += Illustration_Tapped;
                    cachedImage.GestureRecognizers.Add(illustrationTapGestureRecognizer);

                    rowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                    Grid.SetRow(cachedImage, row);

                    // Inserting at the row number keeps the children in the same order as their
                    // rows.
                    SidePicturesContent.Children.Insert(row, cachedImage);

                    row++;
                }

                // The row definitions are assigned once, after every picture has its row.
                SidePicturesContent.RowDefinitions = rowDefinitions;
            });
        }

        /// <summary>
        /// Busy and IsLoading are set at once on the calling thread, which may be a background one,
        /// while all layout work is queued to the main thread. The local copy of _words lets the
        /// timer detect when a later call has replaced the story.
        /// </summary>
        void DisplayStory()
        {
            Busy = true;

            _wordViews = new List<WordView>();

            // This total feeds the progress fraction in AddParagraph. DownloadReadingStory also
            // checks it, so that alerts appear only when no story is displayed.
            _numberOfParagraphs = _words.NumberOfParagraphs();

            IsLoading = true;

            var words = _words;

            Device.BeginInvokeOnMainThread(() =>
            {
                LoadingProgress = 0;

                // A timer of an earlier story may have stopped partway, so this one starts again
                // at paragraph 1.
                _paragraph = 0;

                ParagraphWordsContent.Children.Clear();
                SidePicturesContent.Children.Clear();

                // Paragraphs are added one every 250 ms so the page fills in gradually with
                // visible progress. When AddParagraph returns false, the controls are enabled and
                // a server refresh begins. A timer stops as soon as another story's words replace
                // the ones it adds.
                Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                {
                    if (words != _words) { return false; }

                    if (AddParagraph()) { return true; }

                    // This point is reached once AddParagraph finds no more words. Play, speed and
                    // font controls return to full opacity, Busy clears, and the refresh download
                    // starts.
                    IsLoading = false;

                    PauseButton.IsVisible = false;
                    ShowShadowControlsButton.IsVisible = false;

                    PlayButton.IsVisible = true;
                    PlayButton.Opacity = 1;
                    PlayButtonIcon.Opacity = 1;

                    SpeedButtonIcon.Opacity = 1;

                    FontSizeButtonIcon.Opacity = 1;

                    Busy = false;

                    DownloadReadingStory();

                    return false;
                });
            });
        }

        /// <summary>
        /// The chapter is captured at the start, so results or errors that arrive after another
        /// chapter has been chosen are discarded. Results from Download(false) are shown only when
        /// the returned words are not null.
        /// </summary>
        void DownloadReadingStory()
        {
            // The thread runs an async lambda, so the thread itself ends at the first await and
            // the rest continues wherever the awaited task resumes.
            var thread = new Thread(async () =>
            {
                var chapter = _chapter;

                try
                {
                    var (words, illustrations) = await _readingService.Download(false);

                    if (words != null)
                    {
                        if (chapter.Id != _chapter.Id) { return; }

                        _words = words;
                        _pictures = illustrations;
                        DisplayStory();
                        DisplaySideImages();
                    }
                }
                catch (Exception ex)
                {
                    if (chapter.Id != _chapter.Id) { return; }

                    Busy = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // A missing connection is recognised by the exception message containing
                        // App.NoInternetErrorMessage; any other error is tracked together with the
                        // chapter. In both cases an alert is shown only when _numberOfParagraphs
                        // is below 1, so a story already on screen is not interrupted.
                        if (ex.Message.Contains(App.NoInternetErrorMessage))
                        {
                            if (_numberOfParagraphs < 1)
                            {
                                await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Okay);
                            }
                        }
                        else
                        {
                            ex.TrackError("Chapter", _chapter);

                            if (_numberOfParagraphs < 1)
                            {
                                await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay);
                            }
                        }
                    });
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Marks the matching chapter row as downloaded; a chapter that is not in the list is
        /// ignored.
        /// </summary>
        public void OnDidDownload(Chapter chapter)
        {
            var chapterCellViewModel = ChapterCellViewModels.FirstOrDefault(x => x.Chapter.Id == chapter.Id);

            if (chapterCellViewModel != null) { chapterCellViewModel.IsDownloaded = true; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Finds the illustration whose File name ends the image's Source string. It then fills the
        /// editor fields with that illustration's index and its placement and size for all three
        /// platforms, and shows the update view. A sender that is not a CachedImage, or a source
        /// with no matching file, does nothing.
        /// </summary>
        void Illustration_Tapped(object sender, EventArgs e)
        {
            _selectedCachedImage = sender as CachedImage;

            if (_selectedCachedImage == null)
            {
                return;
            }

            _selectedIllustration = _pictures.FirstOrDefault(x => _selectedCachedImage.Source.ToString().EndsWith(x.File));

            if (_selectedIllustration == null)
            {
                return;
            }

            IllustrationFileTextBox.Text = _selectedIllustration.File;
            IllustrationIndexTextBox.Text = _selectedIllustration.Index.ToString();

            IllustrationTabletTextBox.Text = _selectedIllustration.Tablet;
            IllustrationTabletWidthTextBox.Text = _selectedIllustration.Tablet_Width.ToString();
            IllustrationTabletHeightTextBox.Text = _selectedIllustration.Tablet_Height.ToString();

            IllustrationWindowsTextBox.Text = _selectedIllustration.Windows;
            IllustrationWindowsWidthTextBox.Text = _selectedIllustration.Windows_Width.ToString();
            IllustrationWindowsHeightTextBox.Text = _selectedIllustration.Windows_Height.ToString();

            IllustrationMacTextBox.Text = _selectedIllustration.Mac;
            IllustrationMacWidthTextBox.Text = _selectedIllustration.Mac_Width.ToString();
            IllustrationMacHeightTextBox.Text = _selectedIllustration.Mac_Height.ToString();

            IllustrationUpdateView.IsVisible = true;
        }

        void ShowShadowControlsButton_Tapped(object sender, EventArgs e)
        {
            // Ignored while busy.
            if (Busy) { return; }

            Background_Tapped(sender, e);

            ShadowControls.IsVisible = true;
        }

        void DismissShadowControlButton_Tapped(object sender, EventArgs e)
        {
            ShadowControls.IsVisible = false;
        }

        void StartShadowButton_Tapped(object sender, EventArgs e)
        {
            if (Busy) { return; }

            Background_Tapped(sender, e);

            // Shadowing starts with the loaded words and the current multiplier, and the shadow
            // controls stay open.
            _readingService?.StartShadowing(_words, ShadowSlider.Value);

            ShadowControls.IsVisible = true;
        }

        void ShadowSliderRefreshButton_Tapped(object sender, EventArgs e)
        {
            // Setting the value to 0 raises ShadowSlider_ValueChanged, which passes 0 on to the
            // service once a service exists.
            ShadowSlider.Value = 0;
        }

        void PlayButton_Tapped(object sender, EventArgs e)
        {
            if (Busy) { return; }
            // An opacity below 1 is the disabled state set on chapter selection; DisplayStory
            // restores it to 1 once loading completes.
            if (PlayButtonIcon.Opacity < 1) { return; }

            Background_Tapped(sender, e);

            // If a word was tapped, playback starts from that word; otherwise Play uses the speed
            // slider. Either way the tapped word is then cleared, so the next tap plays normally.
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

        void PauseButton_Tapped(object sender, EventArgs e)
        {
            // The visibility of the shadow controls button serves as the sign that shadowing is
            // active. In that case shadowing stops and the controls close; otherwise ordinary
            // playback pauses.
            if (ShowShadowControlsButton.IsVisible)
            {
                _readingService.StopShadowing();
                DismissShadowControlButton_Tapped(sender, e);
            }
            else
            {
                _readingService?.Pause();
            }            
        }

        void SpeedSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Passes the new speed straight to the service.
            _readingService.SetSpeed(e.NewValue);
        }

        /// <summary>
        /// Debounces resizing: only the first change in a burst starts a timer of 100 ms, or 250 ms
        /// on UWP, and later changes only update _newFontSize. When the timer fires, every word
        /// view and the service get the latest value once. Example: values 18, 20 and 22 arriving
        /// within 100 ms produce a single resize to 22.
        /// </summary>
        void FontSizeSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            _newFontSize = e.NewValue;

            if (_willChangeFontSize) { return; }

            _willChangeFontSize = true;

            var time = TimeSpan.FromMilliseconds(100);

            if(DeviceInfo.Platform == DevicePlatform.UWP)
            {
                time = TimeSpan.FromMilliseconds(250);
            }

            Device.StartTimer(time, () =>
            {
                // Clearing the flag before resizing lets a change made after this point start a
                // new timer.
                _willChangeFontSize = false;

                foreach (var view in _wordViews)
                {
                    view.SetFont(_newFontSize);
                }

                _readingService?.FontSizeChanged(_newFontSize);

                return false;
            });
        }

        #endregion

    }
}
