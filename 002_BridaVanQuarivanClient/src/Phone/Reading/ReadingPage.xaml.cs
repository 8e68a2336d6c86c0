/*
 * Shows one chapter as a reading page: each word is a tappable view laid out paragraph by
 * paragraph in flex containers, with illustrations placed between paragraphs. The constructor
 * builds the controls, creates the reading service, restores its settings and starts a background
 * thread that fetches the words and illustrations. While the page is visible, a 100 ms timer asks
 * the service for the current narration span, highlights the matching words, scrolls to them and
 * switches the play, pause and shadow buttons. Taps, sliders and page disappearance send actions
 * and settings back to the same service.
 */
using BridaVan.Quarivan.Client.Shared.Views.Reading;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Reading;
using BridaVan.Quarivan.Reading.Device;
using BridaVan.Quarivan.Reading.Models;
using BridaVan.Quarivan.Shared.Enums;
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Course = BridaVan.Quarivan.Shared.Models.Course;
using Chapter = BridaVan.Quarivan.Shared.Models.Chapter;

namespace BridaVan.Quarivan.Client.Phone.Reading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadingPage : ContentPage, IReadingServiceClient, IDeviceStoryPlayerClient
    {
        private readonly Course _course;
        private readonly Chapter _chapter;
        private readonly ReadingService _readingService;

        /// <summary>
        /// Every WordView created so far, across all paragraphs; the timer searches this list to
        /// find which views to highlight.
        /// </summary>
        private List<WordView> _wordViews;
        /// <summary>
        /// Filled by the background load in GetReadingStory; AddParagraph takes each paragraph's
        /// words from it by Paragraph number.
        /// </summary>
        private List<Word> _words;
        private List<Illustration> _pictures;

        private readonly StorySettings _storySettings;

        /// <summary>
        /// Top spacing bound from XAML: 35 on iOS, 0 on every other platform.
        /// </summary>
        public double StatusBarHeight => Device.RuntimePlatform == Device.iOS ? 35 : 0;

        public FontSize FontSize => FontSize.Instance;
        public Icons Icons { get; }

        private IText _text => Text.Instance;

        /// <summary>
        /// Set to true when loading starts; while true, word taps are ignored.
        /// </summary>
        bool _busy = false;
        public bool Busy
        {
            get { return _busy; }
            set { _busy = value; OnPropertyChanged(nameof(Busy)); }
        }

        bool _isBuffering;
        public bool IsBuffering
        {
            get { return _isBuffering; }
            set { _isBuffering = value; OnPropertyChanged(nameof(IsBuffering)); }
        }

        /// <summary>
        /// Set to true by OnAppearing and false by OnDisappearing; the timer returns it, so the
        /// timer stops repeating once the page is hidden.
        /// </summary>
        bool _isActive;

        /// <summary>
        /// Span of the narration last scrolled to; a zero start means nothing has been scrolled to
        /// yet.
        /// </summary>
        TimeSpan _lastStartsAt = TimeSpan.Zero;
        TimeSpan _lastEndsAt = TimeSpan.Zero;

        /// <summary>
        /// One-based number of the last paragraph added; AddParagraph resets it to 0 when no words
        /// remain.
        /// </summary>
        int _paragraph = 0;
        int _numberOfParagraphs = 0;

        private bool _isLoading = false;
        /// <summary>
        /// While true, both word taps and the refresh timer do nothing.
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

        private double _loadingProgress = 0.0;
        /// <summary>
        /// Fraction of paragraphs added so far, bound to the loading progress bar.
        /// </summary>
        public double LoadingProgress
        {
            get { return _loadingProgress; }
            set
            {
                _loadingProgress = value;
                OnPropertyChanged(nameof(LoadingProgress));
            }
        }

        /// <summary>
        /// Guards WordView_SingleTap so a second tap is ignored until the current pronunciation
        /// finishes.
        /// </summary>
        bool _isPronouncing = false;

        Word _tappedWord = null;
        bool _didDownloadStory = false;

        double _newFontSize = 0;
        bool _willChangeFontSize;

        Illustration _selectedIllustration;
        CachedImage _selectedCachedImage;

        /// <summary>
        /// Setting BindingContext to this page lets the XAML bind to Busy, IsBuffering, IsLoading,
        /// LoadingProgress, FontSize, Icons and StatusBarHeight.
        /// </summary>
        public ReadingPage(Course course, Chapter chapter)
        {
            InitializeComponent();

            _course = course;
            _chapter = chapter;
            Title = chapter.Title;

            // Keeps the display awake while the story plays; OnExit turns it back off.
            DeviceDisplay.KeepScreenOn = true;

            Icons = new Icons();

            NavigationPage.SetHasNavigationBar(this, false);

            TapGestureRecognizer backButtonTapGestureRecognizer = new TapGestureRecognizer();
            // The page is popped before OnExit runs, so OnExit's cleanup happens after the
            // navigation animation.
            backButtonTapGestureRecognizer.Tapped += async (object sender, EventArgs e) =>
            {
                await Navigation.PopAsync(true);
                OnExit();
            };
            BackButton.GestureRecognizers.Add(backButtonTapGestureRecognizer);
            // The custom back button is shown only on iOS.
            BackButton.IsVisible = Device.RuntimePlatform == Device.iOS;

            _wordViews = new List<WordView>();

            SpeedSlider.Value = 1.0;

            // The font size slider ranges from 0.16 to 0.22 and starts at the minimum.
            FontSizeSlider.Minimum = 0.16;
            FontSizeSlider.Value = 0.16;
            FontSizeSlider.Maximum = 0.22;

            if (DeviceInfo.Platform == DevicePlatform.Android)
                LoadingProgressBar.Margin = new Thickness(0, -6, 0, 0);

            BindingContext = this;

            if (DeviceInfo.Platform == DevicePlatform.iOS)
                LoadingProgressBar.VerticalOptions = LayoutOptions.End;

            _readingService = new ReadingService(_course, _chapter, this);
            // Settings come from the service, so the service has to exist before the shadow slider
            // can be restored.
            _storySettings = _readingService.GetStorySettings();
            ShadowSlider.Value = _storySettings.ShadowMultiplier;

            GetReadingStory();

            double fontSize = _readingService.GetFontSize();

            // A stored size below 0.16, such as 0, is ignored and the slider stays at 0.16; the
            // slider clamps values above 0.22 to its maximum.
            if (fontSize >= FontSizeSlider.Minimum)
                FontSizeSlider.Value = fontSize;

            // Handlers are attached only after the initial slider values are set, so restoring
            // saved values does not fire them.
            ShadowSlider.ValueChanged += ShadowSlider_ValueChanged;
            SpeedSlider.ValueChanged += SpeedSlider_ValueChanged;
            FontSizeSlider.ValueChanged += FontSizeSlider_ValueChanged;

            TapGestureRecognizer playTapGestureRecognizer = new TapGestureRecognizer();
            playTapGestureRecognizer.Tapped += PlayButton_Tapped;
            PlayButton.GestureRecognizers.Add(playTapGestureRecognizer);

            TapGestureRecognizer pauseTapGestureRecognizer = new TapGestureRecognizer();
            pauseTapGestureRecognizer.Tapped += PauseButton_Tapped;
            PauseButton.GestureRecognizers.Add(pauseTapGestureRecognizer);

            TapGestureRecognizer startShadowTapGestureRecognizer = new TapGestureRecognizer();
            startShadowTapGestureRecognizer.Tapped += StartShadowButton_Tapped;
            StartShadowButton.GestureRecognizers.Add(startShadowTapGestureRecognizer);

            TapGestureRecognizer endShadowTapGestureRecognizer = new TapGestureRecognizer();
            endShadowTapGestureRecognizer.Tapped += EndShadowButton_Tapped;
            EndShadowButton.GestureRecognizers.Add(endShadowTapGestureRecognizer);

            TapGestureRecognizer yesReviewTapGestureRecognizer = new TapGestureRecognizer();
            yesReviewTapGestureRecognizer.Tapped += YesReviewButton_Tapped;
            YesReviewButton.GestureRecognizers.Add(yesReviewTapGestureRecognizer);

            TapGestureRecognizer yesShareTapGestureRecognizer = new TapGestureRecognizer();
            yesShareTapGestureRecognizer.Tapped += YesShareButton_Tapped;
            YesShareButton.GestureRecognizers.Add(yesShareTapGestureRecognizer);

            TapGestureRecognizer noThanksTapGestureRecognizer = new TapGestureRecognizer();
            // This handler is shared by both "not now" buttons: it fades out whichever grid is
            // showing over 250 ms, then hides both grids.
            noThanksTapGestureRecognizer.Tapped += async (object o, EventArgs e) =>
            {
                if (ReviewGrid.IsVisible)
                    await ReviewGrid.FadeTo(0, 250);
                if (ShareGrid.IsVisible)
                    await ShareGrid.FadeTo(0, 250);

                ShareGrid.IsVisible = false;
                ReviewGrid.IsVisible = false;
            };
            NotNowReviewButton.GestureRecognizers.Add(noThanksTapGestureRecognizer);
            NotNowShareButton.GestureRecognizers.Add(noThanksTapGestureRecognizer);

            UpdatePhoneButton.Clicked += UpdatePhoneButton_Clicked;
            CloseIllustrationButton.Clicked += CloseIllustrationButton_Clicked;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AndroidStyleHelper androidStyleHelper = new AndroidStyleHelper();
            androidStyleHelper.UpdateStatusBar(new RGBColor(RGBColor.Selected.White), false);

            iOSStatusBarHelper iosStyleHelper = new iOSStatusBarHelper();
            iosStyleHelper.UpdateStatusBar(false);

            _isActive = true;

            // The timer repeats for as long as RefreshStory_TimerTick returns true, which is tied
            // to _isActive.
            Device.StartTimer(TimeSpan.FromMilliseconds(100d), this.RefreshStory_TimerTick);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _isActive = false;

            if (_readingService != null)
            {
                // Copies the current shadow slider value into the settings before they are handed
                // to the service, so it is restored the next time the page opens.
                _storySettings.ShadowMultiplier = ShadowSlider.Value;
                _readingService.UpdateSettings(_storySettings);
            }
        }

        private bool RefreshStory_TimerTick()
        {
            // Each early return still passes back _isActive, so the timer keeps polling until the
            // service has narration to report.
            if (_readingService == null)
                return _isActive;

            if (IsLoading)
                return _isActive;

            Narration narration = _readingService.GetNarration(_words);

            if (narration == null)
                return _isActive;

            IsBuffering = narration.IsBuffering;

            // Keep track of the last word we've revealed
            WordView scrollToWordView = null;

            // Highlights are rebuilt only when the narration span changes. The views are collected
            // in four groups, in this order: exact span match, same start only, same end only,
            // strictly inside. For a span of 1.0–2.0, words at 1.0–1.4, 1.8–2.0 and 1.5–1.8 are
            // all lit, but a word at 0.8–1.2 is not. If a span starts at zero, _lastStartsAt stays
            // zero, so the highlights are rebuilt on every tick.
            if (_lastStartsAt == TimeSpan.Zero || (_lastStartsAt != narration.StartsAt || narration.EndsAt != _lastEndsAt))
            {
                foreach (WordView wordView in _wordViews.Where(x => x.IsHighlighted))
                    wordView.IsHighlighted = false;

                // WordViews to update as "highlighted"
                List<WordView> wordViewsToHighlight = _wordViews.Where(x => x.Word.StartsAt == narration.StartsAt && x.Word.EndsAt == narration.EndsAt).ToList();
                wordViewsToHighlight.AddRange(_wordViews.Where(x => x.Word.StartsAt == narration.StartsAt && x.Word.EndsAt != narration.EndsAt));
                wordViewsToHighlight.AddRange(_wordViews.Where(x => x.Word.StartsAt != narration.StartsAt && x.Word.EndsAt == narration.EndsAt));
                wordViewsToHighlight.AddRange(_wordViews.Where(x => x.Word.StartsAt > narration.StartsAt && x.Word.EndsAt < narration.EndsAt));

                foreach (WordView wordView in wordViewsToHighlight)
                {
                    // The first collected view becomes the scroll target, so an exact match is
                    // preferred over partial matches.
                    if (scrollToWordView == null)
                        scrollToWordView = wordView;

                    wordView.IsHighlighted = true;
                }
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Scrolls only when the target starts somewhere new, then records the span so
                    // the next tick skips both the rebuild and the scroll.
                    if (scrollToWordView != null && _lastStartsAt != scrollToWordView.Word.StartsAt)
                    {
                        // We could be smart about when to scroll to the position, but we always scroll to it
                        WordsScrollView.ScrollToAsync(scrollToWordView, ScrollToPosition.Center, true);

                        // Keep track of which word we're scrolling to so we can avoid having to scroll again
                        _lastStartsAt = narration.StartsAt;
                        _lastEndsAt = narration.EndsAt;
                    }

                    // Toggle visibility of controls
                    if (narration.IsShadowing)
                    {
                        // While shadowing, only the end-shadow button is shown; otherwise exactly
                        // one of play or pause is visible, depending on narration.IsPlaying.
                        PlayButton.IsVisible = false;
                        PauseButton.IsVisible = false;
                        EndShadowButton.IsVisible = true;
                    }
                    else
                    {
                        EndShadowButton.IsVisible = false;
                        PauseButton.IsVisible = narration.IsPlaying;
                        PlayButton.IsVisible = !narration.IsPlaying;
                    }
                }
                catch (Exception)
                {
                }
            });

            // Any exception in the UI block above is discarded, so the timer keeps running.
            return _isActive;
        }

        /// <summary>
        /// Adds the next paragraph to the page and returns false once a paragraph number has no
        /// words, which also resets _paragraph to 0. Illustrations for that number are added before
        /// the empty check is made.
        /// </summary>
        private bool AddParagraph()
        {
            _paragraph++;

            // Only illustrations marked "Center" whose Index equals the paragraph number are
            // placed above that paragraph. Each one shows its local file while the web image
            // loads, or if it fails, with no retries.
            foreach (Illustration illustration in _pictures.Where(x => x.Phone == "Center" && x.Index == _paragraph).ToList())
            {
                (string localFilePath, string webResourcePath) = _readingService.GetUri(illustration);

                CachedImage image = new CachedImage()
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 20, 0, 20),
                    CacheDuration = TimeSpan.FromDays(365),
                    DownsampleToViewSize = false,
                    RetryCount = 0,
                    RetryDelay = 250,
                    BitmapOptimizations = false,
                    LoadingPlaceholder = ImageSource.FromFile(localFilePath),
                    ErrorPlaceholder = ImageSource.FromFile(localFilePath),
                    Source = ImageSource.FromUri(new Uri(webResourcePath))
                };
                TapGestureRecognizer illustrationTapGestureRecognizer = new TapGestureRecognizer();
                illustrationTapGestureRecognizer.Tapped += Illustration_Tapped;
                image.GestureRecognizers.Add(illustrationTapGestureRecognizer);
                ParagraphWordsContent.Children.Add(image);

                if (illustration.HasWidth())
                    image.WidthRequest = illustration.GetWidth();

                if (illustration.HasHeight())
                    image.HeightRequest = illustration.GetHeight();
            }

            // The first paragraph gets a centered byline whose wording depends on the course
            // language.
            if (_paragraph == 1)
            {
                Label label = new Label();
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.HorizontalOptions = LayoutOptions.Center;

                if (_course.TaughtIn == TaughtIn.English)
                    label.Text = "By Lena Morrow";
                else
                    label.Text = "Por Lena Morrow";

                label.TextColor = Color.FromHex("#1A3248");
                label.FontSize = FontSize.Twelve;
                label.Margin = new Thickness(0, 6, 0, 12);
                ParagraphWordsContent.Children.Add(label);
            }

            // Each paragraph gets its own wrapping left-to-right flex row, so words flow like text
            // and the paragraphs stack vertically.
            FlexLayout wordsContainer = new FlexLayout();
            Grid.SetColumn(wordsContainer, 0);
            Grid.SetColumnSpan(wordsContainer, 3);
            wordsContainer.Wrap = FlexWrap.Wrap;
            wordsContainer.AlignItems = FlexAlignItems.Start;
            wordsContainer.AlignContent = FlexAlignContent.Start;
            wordsContainer.VerticalOptions = LayoutOptions.Start;
            wordsContainer.Direction = FlexDirection.Row;
            wordsContainer.FlowDirection = FlowDirection.LeftToRight;
            wordsContainer.Margin = new Thickness(0, 0, 0, 30);
            wordsContainer.Background = null;
            wordsContainer.BackgroundColor = Color.Transparent;

            List<WordView> wordViews = new List<WordView>();

            List<Word> words = _words.Where(x => x.Paragraph == _paragraph).ToList();

            if (!words.Any())
            {
                _paragraph = 0;
                return false;
            }

            foreach (Word word in words)
            {
                // Each view starts at the current font slider value and reports taps through
                // WordView_SingleTap.
                WordView wordView = new WordView(word, FontSizeSlider.Value, new Command(this.WordView_SingleTap));
                wordViews.Add(wordView);
                _wordViews.Add(wordView);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // Views are added in narration order (StartsAt), with Index breaking ties between
                // words that share a start time.
                foreach (WordView wordView in wordViews.OrderBy(x => x.Word.StartsAt).ThenBy(x => x.Word.Index))
                    wordsContainer.Children.Add(wordView);

                ParagraphWordsContent.Children.Add(wordsContainer);
                // For example, paragraph 3 of 12 sets the progress to 3 / 12.0 = 0.25.
                LoadingProgress = _paragraph / Convert.ToDouble(_numberOfParagraphs);
            });

            return true;
        }

        /// <summary>
        /// Pronounces the tapped word. Taps are ignored while the page is busy or loading, or while
        /// an earlier pronunciation is still running.
        /// </summary>
        private async void WordView_SingleTap(object sender)
        {
            if (Busy)
                return;
            if (IsLoading)
                return;
            if (_isPronouncing)
                return;

            if (!(sender is WordView wordView))
                return;

            _isPronouncing = true;
            // Remembers the last word tapped.
            _tappedWord = wordView.Word;

            await _readingService.Pronounce(wordView.Word);

            _isPronouncing = false;
        }

        private void ShadowSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (_readingService == null)
                return;

            // Sends the new multiplier to the service immediately; OnDisappearing also saves it
            // into the stored settings.
            _readingService.ShadowMultiplier = e.NewValue;
        }

        /// <summary>
        /// Loads the story off the UI thread: Busy is set first, then a new thread fetches the
        /// words and illustrations, stores them and calls DisplayStory.
        /// </summary>
        private void GetReadingStory()
        {
            Busy = true;

            _readingService?.Dispose();

            Thread thread = new Thread(() =>
            {
                (List<Word> words, List<Illustration> illustrations) = _readingService.Get();

                // These fields are assigned on the background thread before DisplayStory runs.
                _words = words;
                _pictures = illustrations;

                DisplayStory();
            });
            thread.Start();
        }
    }
}
