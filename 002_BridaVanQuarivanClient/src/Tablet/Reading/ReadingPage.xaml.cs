/*
 * Code-behind for a tablet reading screen. It lets the user pick a target language by flag, lists
 * that course's chapters (first from local storage, then from the network), and follows narration
 * by highlighting the matching word views. OnAppearing wires handlers and starts a 100 ms timer
 * that polls the reading service; OnDisappearing clears _isActive so the timer stops, and removes
 * the handlers again. Busy blocks flag taps while chapters load. Each download captures its
 * language pair so that results for a course the user has since left are dropped. _course is the
 * course shown in the navigation panel, which can differ from the reading service's course whose
 * flag HideNavigationSection restores.
 */
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.Curricula;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Client.Shared.Views.Reading;
using BridaVan.Quarivan.Client.Tablet.Reading.CellViewModels;
using Plugin.StoreReview;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using BridaVan.Quarivan.Reading;
using System.Threading;
using Xamarin.Forms.Xaml;
using BridaVan.Quarivan.Reading.Device;
using BridaVan.Quarivan.Reading.Models;
using FFImageLoading.Forms;
using System;

namespace BridaVan.Quarivan.Client.Tablet.Reading
{
    public partial class ReadingPage : ContentPage, IReadingServiceClient, IDeviceStoryPlayerClient
    {
        #region Fields

        /// <summary>
        /// Course shown in the navigation panel. It is replaced on each flag pick for a different
        /// course, even before its chapters arrive.
        /// </summary>
        private Course _course;
        private Chapter _chapter;
        /// <summary>
        /// Null until a story is opened. While it is null, the timer tick does nothing and
        /// HideNavigationSection clears every flag highlight.
        /// </summary>
        private ReadingService _readingService;
        /// <summary>
        /// Replaced on a background thread in GetChapters with a service built for the selected
        /// course. Later calls (DownloadChapters, user settings) use that instance.
        /// </summary>
        private CurriculaService _curriculaService;
        /// <summary>
        /// Language of instruction read from user settings on each appearance. It is compared with
        /// _course.TaughtIn to decide whether a flag tap needs a new course.
        /// </summary>
        private TaughtIn _taughtIn;
        // Read on each use: Text.Set replaces the instance when the language of instruction changes.
        private IText _text => Text.Instance;

        private List<Word> _words;
        private List<Illustration> _pictures;
        /// <summary>
        /// Views for the words on screen. The timer tick scans this list by each word's
        /// StartsAt/EndsAt to choose which views to highlight.
        /// </summary>
        private List<WordView> _wordViews = new List<WordView>();
        private StorySettings _storySettings;

        /// <summary>
        /// True while the page is visible. The timer callback returns it, so setting it to false in
        /// OnDisappearing ends the polling.
        /// </summary>
        private bool _isActive;
        private bool _isLoading;
        private double _loadingProgress;
        private int _paragraph;
        private int _numberOfParagraphs;
        private bool _isPronouncing;
        private Word _tappedWord;
        /// <summary>
        /// Start and end of the narration span last scrolled to. Together they let the tick skip
        /// re-highlighting while the narrated span is unchanged.
        /// </summary>
        private TimeSpan _lastStartsAt;
        private TimeSpan _lastEndsAt;

        private double _newFontSize;
        private bool _willChangeFontSize;

        private Illustration _selectedIllustration;
        private CachedImage _selectedCachedImage;

        #endregion

        #region OnAppearing / OnDisappearing

        /// <summary>
        /// Runs on every appearance, so each subscription and recognizer added here has a matching
        /// removal in OnDisappearing. Without that removal, every return to the page would add
        /// another copy, and each tap would fire its handler several times.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            var systemBarHelper = new AndroidStyleHelper();
            systemBarHelper.UpdateStatusBar(new RGBColor(RGBColor.Selected.Color2), true);
            var iosStatusBarHelper = new iOSStatusBarHelper();
            iosStatusBarHelper.UpdateStatusBar(true);

            RomanFlagImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.RomanFlag.png");
            FrenchFlagImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.FrenchFlag.png");
            ItalianFlagImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.ItalianFlag.png");
            AmericanFlagImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.AmericanFlag.png");

            // Settings are read before Text.Set and the language branch below, because both depend
            // on the stored TaughtIn.
            var settings = _curriculaService.GetUserSettings();
            _taughtIn = settings.TaughtIn;
            // A stored size below the slider's minimum, such as an unset zero, is ignored and the
            // slider keeps its XAML value.
            if (settings.ReadingFontSize >= FontSizeSlider.Minimum)
            {
                FontSizeSlider.Value = settings.ReadingFontSize;
            }

            // Switches the shared text instance. _text reads Text.Instance on each use, so alerts
            // shown after this point use the new language.
            Text.Set(_taughtIn);

            // For English instruction the American flag is hidden, so English cannot be picked as
            // the target language. Any other instruction language shows it.
            if (_taughtIn == TaughtIn.English)
            {
                NativeLanguageLabel.Text = "English";
                NativeLanguageImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.USFlag.png");
                QuarivanImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.Quarivan.png");
                AmericanFlagButton.IsVisible = false;
            }
            else
            {
                NativeLanguageLabel.Text = "Español";
                NativeLanguageImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.MexicoFlag.png");
                QuarivanImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.Quarivan-es.png");
                AmericanFlagButton.IsVisible = true;
            }

            // Subscribed after the saved font size is applied above, so restoring that value does
            // not run FontSizeSlider_ValueChanged.
            ShadowSlider.ValueChanged += ShadowSlider_ValueChanged;
            SpeedSlider.ValueChanged += SpeedSlider_ValueChanged;
            FontSizeSlider.ValueChanged += FontSizeSlider_ValueChanged;

            // Each flag tap funnels into TargetLanguage_Selected with its own language. Busy
            // checks and course switching happen there.
            var frenchCourseButtonTapGestureRecognizer = new TapGestureRecognizer();
            frenchCourseButtonTapGestureRecognizer.Tapped += (s, e) =>
            {
                TargetLanguage_Selected(TargetLanguage.French);
            };
            FrenchFlagButton.GestureRecognizers.Add(frenchCourseButtonTapGestureRecognizer);

            var italianCourseButtonTapGestureRecognizer = new TapGestureRecognizer();
            italianCourseButtonTapGestureRecognizer.Tapped += (s, e) =>
            {
                TargetLanguage_Selected(TargetLanguage.Italian);
            };
            ItalianFlagButton.GestureRecognizers.Add(italianCourseButtonTapGestureRecognizer);

            var romanCourseButtonTapGestureRecognizer = new TapGestureRecognizer();
            romanCourseButtonTapGestureRecognizer.Tapped += (s, e) =>
            {
                TargetLanguage_Selected(TargetLanguage.Latin);
            };
            RomanFlagButton.GestureRecognizers.Add(romanCourseButtonTapGestureRecognizer);

            var americanCourseButtonTapGestureRecognizer = new TapGestureRecognizer();
            americanCourseButtonTapGestureRecognizer.Tapped += (s, e) =>
            {
                TargetLanguage_Selected(TargetLanguage.English);
            };
            AmericanFlagButton.GestureRecognizers.Add(americanCourseButtonTapGestureRecognizer);

            var playButtonTapGestureRecognizer = new TapGestureRecognizer();
            playButtonTapGestureRecognizer.Tapped += PlayButton_Tapped;
            PlayButton.GestureRecognizers.Add(playButtonTapGestureRecognizer);

            var pauseButtonTapGestureRecognizer = new TapGestureRecognizer();
            pauseButtonTapGestureRecognizer.Tapped += PauseButton_Tapped;
            PauseButton.GestureRecognizers.Add(pauseButtonTapGestureRecognizer);

            var startShadowButtonTapGestureRecognizer = new TapGestureRecognizer();
            startShadowButtonTapGestureRecognizer.Tapped += StartShadowButton_Tapped;
            StartShadowButton.GestureRecognizers.Add(startShadowButtonTapGestureRecognizer);

            var showShadowControlsButtonTapGestureRecognizer = new TapGestureRecognizer();
            showShadowControlsButtonTapGestureRecognizer.Tapped += ShowShadowControlsButton_Tapped;
            ShowShadowControlsButton.GestureRecognizers.Add(showShadowControlsButtonTapGestureRecognizer);

            var dismissShadowControlButtonTapGestureRecognizer = new TapGestureRecognizer();
            dismissShadowControlButtonTapGestureRecognizer.Tapped += DismissShadowControlButton_Tapped;
            DismissShadowControlButton.GestureRecognizers.Add(dismissShadowControlButtonTapGestureRecognizer);

            var shadowResetButtonTapGestureRecognizer = new TapGestureRecognizer();
            shadowResetButtonTapGestureRecognizer.Tapped += ShadowSliderRefreshButton_Tapped;
            ShadowResetButton.GestureRecognizers.Add(shadowResetButtonTapGestureRecognizer);

            var speedButtonTapGestureRecognizer = new TapGestureRecognizer();
            speedButtonTapGestureRecognizer.Tapped += SpeedButton_Tapped;
            SpeedButton.GestureRecognizers.Add(speedButtonTapGestureRecognizer);

            var fontSizeButtonTapGestureRecognizer = new TapGestureRecognizer();
            fontSizeButtonTapGestureRecognizer.Tapped += FontSizeButton_Tapped;
            FontSizeButton.GestureRecognizers.Add(fontSizeButtonTapGestureRecognizer);

            var dismissFontSizeControlButtonTapGestureRecognizer = new TapGestureRecognizer();
            dismissFontSizeControlButtonTapGestureRecognizer.Tapped += DismissFontSizeControlButton_Tapped;
            DismissFontSizeControlButton.GestureRecognizers.Add(dismissFontSizeControlButtonTapGestureRecognizer);

            var dismissSpeedControlButtonTapGestureRecognizer = new TapGestureRecognizer();
            dismissSpeedControlButtonTapGestureRecognizer.Tapped += DismissSpeedControlButton_Tapped;
            DismissSpeedControlButton.GestureRecognizers.Add(dismissSpeedControlButtonTapGestureRecognizer);

            // One recognizer is shared by the reading area and the navigation backdrop, so a tap
            // on either calls Background_Tapped. Both views are cleared on disappearing.
            var backgroundTapGestureRecognizer = new TapGestureRecognizer();
            backgroundTapGestureRecognizer.Tapped += Background_Tapped;
            ReadingSection.GestureRecognizers.Add(backgroundTapGestureRecognizer);
            NavigationSectionBackground.GestureRecognizers.Add(backgroundTapGestureRecognizer);

            var nativeLanguageButtonTapGestureRecognizer = new TapGestureRecognizer();
            nativeLanguageButtonTapGestureRecognizer.Tapped += NativeLanguageButton_Tapped;
            NativeLanguageButton.GestureRecognizers.Add(nativeLanguageButtonTapGestureRecognizer);

            // Set before the timer starts, so the first tick returns true and the timer keeps
            // repeating.
            _isActive = true;
            // Device.StartTimer repeats while the callback returns true. The tick returns
            // _isActive on every path, so polling continues until OnDisappearing sets it to false.
            Device.StartTimer(TimeSpan.FromMilliseconds(100), RefreshStory_TimerTick);
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so no navigation or app exit
        /// follows.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //We do not want the user to kill the application from this screen.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Cleared first so the next timer tick returns false and stops polling even while the
            // rest of the teardown runs.
            _isActive = false;

            SaveReadingSettings();

            //Remove References
            ShadowSlider.ValueChanged -= ShadowSlider_ValueChanged;
            SpeedSlider.ValueChanged -= SpeedSlider_ValueChanged;
            FontSizeSlider.ValueChanged -= FontSizeSlider_ValueChanged;
            ItalianFlagButton.GestureRecognizers.Clear();
            FrenchFlagButton.GestureRecognizers.Clear();
            RomanFlagButton.GestureRecognizers.Clear();
            AmericanFlagButton.GestureRecognizers.Clear();
            PlayButton.GestureRecognizers.Clear();
            PauseButton.GestureRecognizers.Clear();
            ShowShadowControlsButton.GestureRecognizers.Clear();
            DismissShadowControlButton.GestureRecognizers.Clear();
            ShadowResetButton.GestureRecognizers.Clear();
            StartShadowButton.GestureRecognizers.Clear();
            FontSizeButton.GestureRecognizers.Clear();
            SpeedButton.GestureRecognizers.Clear();
            DismissFontSizeControlButton.GestureRecognizers.Clear();
            DismissSpeedControlButton.GestureRecognizers.Clear();
            ReadingSection.GestureRecognizers.Clear();
            NavigationSectionBackground.GestureRecognizers.Clear();
            NativeLanguageButton.GestureRecognizers.Clear();
        }


        #endregion

        /// <summary>
        /// Polls the reading service every 100 ms. Early returns skip a tick while no story is
        /// open, while IsLoading is set, or when there is no narration yet; the return value still
        /// keeps the timer alive. Highlights are recomputed only when the narrated span differs
        /// from the last one scrolled to. Visibility changes and scrolling are posted to the main
        /// thread.
        /// </summary>
        private bool RefreshStory_TimerTick()
        {
            if (_readingService is null)
            {
                return _isActive;
            }

            if (IsLoading)
            {
                return _isActive;
            }

            // The narration is computed against the current word list, so its StartsAt/EndsAt can
            // be matched against each WordView's word below.
            Narration narration = _readingService.GetNarration(_words);

            if (narration is null)
            {
                return _isActive;
            }

            IsBuffering = narration.IsBuffering;

            WordView scrollToWordView = null;
            // A default _lastStartsAt forces recomputation on the first tick. Afterwards a change
            // in either the start or the end of the span triggers it.
            if (_lastStartsAt == default(TimeSpan) || _lastStartsAt != narration.StartsAt || narration.EndsAt != _lastEndsAt)
            {
                // Clears every old highlight before marking the new set, so at most the words of
                // the current span stay lit.
                foreach (WordView wordView in _wordViews.Where(x => x.IsHighlighted))
                    wordView.IsHighlighted = false;

                // Matches are gathered in priority order: exact span, then same start only, then
                // same end only, then strictly inside. The four conditions exclude each other, so
                // no view is added twice. For narration 1.2–1.8 s, a word at 1.2–1.8 comes first;
                // 1.2–1.5 and 1.5–1.8 come next; 1.3–1.6 comes last.
                var activeWordViews = _wordViews.Where(x => x.Word.StartsAt == narration.StartsAt && x.Word.EndsAt == narration.EndsAt).ToList();
                activeWordViews.AddRange(_wordViews.Where(x => x.Word.StartsAt == narration.StartsAt && x.Word.EndsAt != narration.EndsAt));
                activeWordViews.AddRange(_wordViews.Where(x => x.Word.StartsAt != narration.StartsAt && x.Word.EndsAt == narration.EndsAt));
                activeWordViews.AddRange(_wordViews.Where(x => x.Word.StartsAt > narration.StartsAt && x.Word.EndsAt < narration.EndsAt));
                foreach (WordView activeWordView in activeWordViews)
                {
                    // The first match becomes the scroll target, so an exact-span word is
                    // preferred whenever one exists.
                    if (scrollToWordView is null)
                    {
                        scrollToWordView = activeWordView;
                    }
                    activeWordView.IsHighlighted = true;
                }
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // Runs only when there is a target whose start differs from the last recorded
                // start. If no word view matches the span, the recorded values stay unchanged and
                // the comparison above repeats on the next tick.
                if (scrollToWordView != null && _lastStartsAt != scrollToWordView.Word.StartsAt)
                {
                    // Auto-scroll happens only during shadowing or on iOS. On other platforms in
                    // normal playback, only the highlight moves.
                    if (narration.IsShadowing || Device.RuntimePlatform == Device.iOS)
                    {
                        WordsScrollView.ScrollToAsync(scrollToWordView, ScrollToPosition.Center, true);
                    }
                    // The narration's span is recorded, not the target word's, so the next tick
                    // compares like with like against the narration.
                    _lastStartsAt = narration.StartsAt;
                    _lastEndsAt = narration.EndsAt;
                }

                // While shadowing, the pause button is always shown regardless of IsPlaying.
                // Otherwise play and pause mirror IsPlaying and exactly one of them is visible.
                if (narration.IsShadowing)
                {
                    //Show Shadow Settings and Control as Time Progress.
                    ShowShadowControlsButton.IsVisible = true;
                    PlayButton.IsVisible = false;
                    PauseButton.IsVisible = true;
                }
                else
                {
                    //Hide Shadow settings.
                    ShowShadowControlsButton.IsVisible = false;
                    PauseButton.IsVisible = narration.IsPlaying;
                    PlayButton.IsVisible = !narration.IsPlaying;
                }
            });

            return _isActive;
        }

        /// <summary>
        /// Handles a flag tap in one of three ways. Tapping the current course while its panel is
        /// open closes the panel. A different target language, or a course built for another
        /// TaughtIn, starts a fresh course. Tapping the current course while the panel is closed
        /// reopens it and downloads again.
        /// </summary>
        private void TargetLanguage_Selected(TargetLanguage targetLanguage)
        {
            // Ignores taps while chapters are loading, so a second course cannot be started on top
            // of a pending one.
            if (Busy)
            {
                return;
            }
            DismissControls();

            // Toggling closed leaves _course and its chapter list intact for the next open.
            if (NavigationSection.IsVisible && _course != null && _course.TargetLanguage == targetLanguage)
            {
                NavigationSection.IsVisible = false;
            }
            else if (_course is null || _course.TargetLanguage != targetLanguage || _course.TaughtIn != _taughtIn)
            {

                // All highlighters are cleared before exactly one is set, so only the tapped flag
                // stays marked.
                FrenchCourseHighlighter.IsVisible = false;
                LatinCourseHighlighter.IsVisible = false;
                EnglishCourseHighlighter.IsVisible = false;
                ItalianCourseHighlighter.IsVisible = false;
                if (targetLanguage == TargetLanguage.French)
                {
                    FrenchCourseHighlighter.IsVisible = true;
                }
                else if (targetLanguage == TargetLanguage.Latin)
                {
                    LatinCourseHighlighter.IsVisible = true;
                }
                else if (targetLanguage == TargetLanguage.English)
                {
                    EnglishCourseHighlighter.IsVisible = true;
                }
                else if (targetLanguage == TargetLanguage.Italian)
                {
                    ItalianCourseHighlighter.IsVisible = true;
                }
                // Cleared before the new course is set, so the panel opens empty instead of
                // showing the previous course's chapters.
                ChapterCellViewModels = new ObservableCollection<ChapterCellViewModel>();
                ShowNavigationSection();
                _course = new Course(targetLanguage, _taughtIn);
                GetChapters();
            }
            else
            {
                // Same course with the panel closed: reopen it and refresh from the network. The
                // stored chapters and download records are read again first, since DownloadChapters
                // compares against them and hands back those records.
                ShowNavigationSection();
                Busy = true;
                _curriculaService.GetChapters(_course);
                DownloadChapters();
            }
        }

        /// <summary>
        /// Sets the title on the caller's thread, then reads stored chapters on a background thread
        /// before starting the network download. A chapter matching _chapter by Id is marked
        /// selected. An empty local result sets Busy so flag taps stay blocked until
        /// DownloadChapters finishes and clears it.
        /// </summary>
        private void GetChapters()
        {
            NavigationTitle.Text = _course.Title;

            new Thread(() =>
            {
                // Replaces the shared service with one for the new course. DownloadChapters,
                // started at the end of this thread, uses this instance.
                _curriculaService = new CurriculaService(_course);
                (List<Chapter> chapters, List<DownloadRecord> downloadRecords) = _curriculaService.GetChapters(_course);

                var chapterCellViewModels = new ObservableCollection<ChapterCellViewModel>();

                foreach (var chapter in chapters)
                {
                    var isSelected = false;
                    if (_chapter != null)
                    {
                        isSelected = _chapter.Id == chapter.Id;
                    }
                    // Chapters without a download record get a null record in their cell view
                    // model.
                    var downloadRecord = downloadRecords.FirstOrDefault(record => record.ChapterId == chapter.Id);
                    var chapterCellViewModel = new ChapterCellViewModel(chapter, downloadRecord, isSelected);

                    chapterCellViewModels.Add(chapterCellViewModel);
                }
                ChapterCellViewModels = new ObservableCollection<ChapterCellViewModel>(chapterCellViewModels);

                if (!ChapterCellViewModels.Any())
                {
                    Busy = true;
                }

                DownloadChapters();
            }).Start();
        }

        /// <summary>
        /// Downloads the chapter list on a new thread and rebuilds the cell view models from the
        /// result. The course is captured first and checked again after the await, so a reply for a
        /// course the user has since switched away from is dropped without touching Busy or the
        /// list.
        /// </summary>
        private void DownloadChapters()
        {
            new Thread(async () =>
            {
                TaughtIn taughtIn = _taughtIn;
                TargetLanguage targetLanguage = _course.TargetLanguage;

                try
                {
                    (List<Chapter> chapters, List<DownloadRecord> downloadRecords) = await _curriculaService.DownloadChapters(new Course(targetLanguage, taughtIn));

                    // Stale reply: the user picked another course during the download, and that
                    // course's own download owns Busy and the list.
                    if (_course.TaughtIn != taughtIn || _course.TargetLanguage != targetLanguage)
                    {
                        return;
                    }

                    // An empty download keeps whatever stored chapters were already shown and
                    // clears Busy. The no-connection alert appears only when nothing at all is
                    // listed.
                    if (!chapters.Any())
                    {
                        Busy = false;

                        if (!_chapterCellViewModels.Any())
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DisplayAlert(App.Name, _text.NoInternetConnection, _text.Close);
                            });
                        }
                        return;
                    }
                    else if (!Busy)
                    {
                        Busy = true;
                    }

                    // Built through the backing field and then published once through the
                    // property, so bindings see a single replacement instead of each added item.
                    _chapterCellViewModels = new ObservableCollection<ChapterCellViewModel>();
                    foreach (var chapter in chapters)
                    {
                        var isSelected = false;
                        if (_chapter != null)
                        {
                            isSelected = _chapter.Id == chapter.Id;
                        }
                        var downloadRecord = downloadRecords.FirstOrDefault(x => x.ChapterId == chapter.Id);
                        var chapterCellViewModel = new ChapterCellViewModel(chapter, downloadRecord, isSelected);

                        _chapterCellViewModels.Add(chapterCellViewModel);
                    }

                    // Building a new collection, rather than clearing the old one, means views
                    // bound to the previous collection keep it until the change notification
                    // arrives.
                    ChapterCellViewModels = new ObservableCollection<ChapterCellViewModel>(_chapterCellViewModels);
                    Busy = false;

                    Device.BeginInvokeOnMainThread(ShowNavigationSection);
                }
                catch (Exception exception)
                {
                    // The same stale-course check as the success path, so an old failure cannot
                    // clear Busy or show an alert for the new course.
                    if (_course.TaughtIn != taughtIn || _course.TargetLanguage != targetLanguage)
                    {
                        return;
                    }

                    // Cleared as on the other paths, so the flags take taps again after the alert.
                    Busy = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Errors whose message contains the app's no-internet text are not
                        // tracked. Other errors are tracked with the course. In both cases the
                        // alert is skipped when chapters are already listed, so stored chapters
                        // can be read offline without an interruption.
                        if (exception.Message.Contains(App.NoInternetErrorMessage))
                        {
                            if (_chapterCellViewModels.Any())
                            {
                                return;
                            }
                            await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Okay);
                        }
                        else
                        {
                            exception.TrackError("Course", _course);
                            if (_chapterCellViewModels.Any())
                            {
                                return;
                            }
                            await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay);
                        }
                    });
                }
            }).Start();
        }

        private void ShowNavigationSection()
        {
            NavigationSection.IsVisible = true;
        }

        /// <summary>
        /// Hides the panel, then makes the flag highlight point back to the course being read
        /// rather than the one last browsed. With no story open, all highlights are cleared.
        /// Example: while reading French, the user opens the Italian panel, which highlights
        /// Italian; hiding it finds French unhighlighted and switches the highlight back to French.
        /// </summary>
        private void HideNavigationSection()
        {
            if (NavigationSection.IsVisible)
            {
                NavigationSection.IsVisible = false;
            }

            var needsTargetLanguageHighlight = false;
            if (_readingService == null)
            {
                FrenchCourseHighlighter.IsVisible = false;
                LatinCourseHighlighter.IsVisible = false;
                EnglishCourseHighlighter.IsVisible = false;
                ItalianCourseHighlighter.IsVisible = false;
                return;
            } else
            {
                var course = _readingService.Course;
                // Only the highlighter of the read course is checked. If it is already visible,
                // the other flags are left as they are.
                if (course.TargetLanguage == TargetLanguage.French && !FrenchCourseHighlighter.IsVisible)
                {
                    needsTargetLanguageHighlight = true;
                }
                else if (course.TargetLanguage == TargetLanguage.Latin && !LatinCourseHighlighter.IsVisible)
                {
                    needsTargetLanguageHighlight = true;
                }
                else if (course.TargetLanguage == TargetLanguage.English && !EnglishCourseHighlighter.IsVisible)
                {
                    needsTargetLanguageHighlight = true;
                }
                else if (course.TargetLanguage == TargetLanguage.Italian && !ItalianCourseHighlighter.IsVisible)
                {
                    needsTargetLanguageHighlight = true;
                }
            }
            
            if (needsTargetLanguageHighlight)
            {
                FrenchCourseHighlighter.IsVisible = false;
                LatinCourseHighlighter.IsVisible = false;
                EnglishCourseHighlighter.IsVisible = false;
                ItalianCourseHighlighter.IsVisible = false;
                if (_readingService.Course.TargetLanguage == TargetLanguage.French)
                {
                    FrenchCourseHighlighter.IsVisible = true;
                }
                else if (_readingService.Course.TargetLanguage == TargetLanguage.Latin)
                {
                    LatinCourseHighlighter.IsVisible = true;
                }
                else if (_readingService.Course.TargetLanguage == TargetLanguage.English)
                {
                    EnglishCourseHighlighter.IsVisible = true;
                }
                else if (_readingService.Course.TargetLanguage == TargetLanguage.Italian)
                {
                    ItalianCourseHighlighter.IsVisible = true;
                }
            }
        }

        #region Properties

        public FontSize FontSize => FontSize.Instance;
        public Icons Icons { get; } = new Icons();

        private bool _busy;
        /// <summary>
        /// Gates flag taps in TargetLanguage_Selected. It is set and cleared from background
        /// threads during chapter loading, and each set raises a change notification for bindings.
        /// </summary>
        public bool Busy
        {
            get { return _busy; }
            set
            {
                _busy = value;
                OnPropertyChanged(nameof(Busy));
            }
        }

        private bool _isBuffering;
        /// <summary>
        /// Set from the narration on every timer tick that has a narration, so its binding follows
        /// the audio's buffering state.
        /// </summary>
        public bool IsBuffering
        {
            get { return _isBuffering; }
            set
            {
                _isBuffering = value;
                OnPropertyChanged(nameof(IsBuffering));
            }
        }

        private ObservableCollection<ChapterCellViewModel> _chapterCellViewModels = new ObservableCollection<ChapterCellViewModel>();
        /// <summary>
        /// The setter replaces the whole collection and notifies. The loaders above always assign a
        /// new collection rather than mutating the bound one.
        /// </summary>
        public ObservableCollection<ChapterCellViewModel> ChapterCellViewModels
        {
            get { return _chapterCellViewModels; }
            set
            {
                _chapterCellViewModels = value;
                OnPropertyChanged(nameof(ChapterCellViewModels));
            }
        }

        /// <summary>
        /// While true, the timer tick returns before reading narration, so no highlighting or
        /// button updates happen.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public double LoadingProgress
        {
            get { return _loadingProgress; }
            set
            {
                _loadingProgress = value;
                OnPropertyChanged(nameof(LoadingProgress));
            }
        }

        #endregion

    }
}
