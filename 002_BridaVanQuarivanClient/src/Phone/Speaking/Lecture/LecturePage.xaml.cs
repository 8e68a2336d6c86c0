/*
 * A phone page that plays one speaking lesson through LessonsService and mirrors its state on
 * screen. The first appearance starts the lecture, then a 100 ms timer polls the service and
 * redraws the phrase, its words, the speaker and which controls show, while taps on the controls
 * go straight to the service. Leaving by the page's own back button, the system back button or
 * after an error runs OnExit, which ends the service and makes the timer stop on its next tick.
 * The service calls back through the player client interface when the lecture ends or a media item
 * fails, and the page then asks for a review or a share, or shows an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Lessons;
using BridaVan.Quarivan.Speaking.Lessons.Device;
using BridaVan.Quarivan.Speaking.Lessons.Enums;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using Microsoft.AppCenter.Crashes;
using Plugin.StoreReview;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Phone.Speaking.Lecture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LecturePage : ContentPage, IDeviceLecturePlayerClient
    {
        private readonly Course _course;
        private readonly SpeakingChapter _chapter;
        private readonly Lesson _lesson;
        private readonly LessonsService _service;
        private readonly IText _text;
        private bool _busy;
        /// <summary>
        /// Set on the first appearance, so later appearances don't load or start the lecture again.
        /// </summary>
        private bool _onDidAppear;
        /// <summary>
        /// Cleared by OnExit; the timer reads it to stop itself.
        /// </summary>
        private bool _isActivePage;
        /// <summary>
        /// Makes the end prompt show once per page, however often LectureEnded is called.
        /// </summary>
        private bool _onDidEnd;
        /// <summary>
        /// Last phrase and speaker drawn, so the timer touches the labels and images only on a
        /// change; _speaker is nullable, so the first response always counts as a change.
        /// </summary>
        private Phrase _phrase;
        private Speaker? _speaker;
        private List<Word> _words;

        public double StatusBarHeight => Device.RuntimePlatform == Device.iOS ? 35 : 0;
        public FontSize FontSize => FontSize.Instance;
        public Icons Icons { get; } = new Icons();
        /// <summary>
        /// Raises the change by name, as the page is its own binding context.
        /// </summary>
        public bool Busy
        {
            get => _busy;
            set
            {
                _busy = value;
                OnPropertyChanged(nameof(Busy));
            }
        }
        /// <summary>
        /// The current phrase's words in Index order; each one is said when tapped.
        /// </summary>
        public List<Word> Words
        {
            get => _words;
            set
            {
                _words = value;
                OnPropertyChanged(nameof(Words));
            }
        }

        public LecturePage(Course course, SpeakingChapter chapter, Lesson lesson)
        {
            InitializeComponent();

            _course = course;
            _chapter = chapter;
            _lesson = lesson;
            // The page passes itself as the player client, so the service can call LectureEnded
            // and MediaItemFailed back.
            _service = new LessonsService(course, chapter, lesson, this);
            _text = Text.Instance;
            Title = course.Title;
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = this;

            var backButtonTap = new TapGestureRecognizer();
            backButtonTap.Tapped += async (sender, e) =>
            {
                OnExit();
                await Navigation.PopAsync(true);
            };
            BackButton.GestureRecognizers.Add(backButtonTap);
            // Shown only on iOS, which has no system back button; elsewhere OnBackButtonPressed
            // handles leaving.
            BackButton.IsVisible = Device.RuntimePlatform == Device.iOS;

            // Each control calls the service directly; the next timer tick then shows whichever
            // buttons the new status allows.
            AddTap(PlayButton, (sender, e) => _service.Play());
            AddTap(PauseButton, (sender, e) => _service.Pause());
            AddTap(RecordButton, RecordButton_Tapped);
            AddTap(RecordStopButton, (sender, e) => _service.RecordStop());
            AddTap(ForwardButton, (sender, e) => _service.Forward());
            AddTap(RewindButton, (sender, e) => _service.Rewind());
            AddTap(YesReviewButton, YesReviewButton_Tapped);
            // Not now fades the prompt out over 250 ms, then hides it so it stops taking taps.
            AddTap(NotNowReviewButton, async (sender, e) => { await ReviewGrid.FadeTo(0, 250); ReviewGrid.IsVisible = false; });
            AddTap(YesShareButton, YesShareButton_Tapped);
            AddTap(NotNowShareButton, async (sender, e) => { await ShareGrid.FadeTo(0, 250); ShareGrid.IsVisible = false; });
        }

        private static void AddTap(View view, EventHandler tapped)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            view.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Loads the lecture on the first appearance and starts it, then polls it every 100 ms,
        /// since the record and replay points are 500 ms windows. A load failure shows an alert and
        /// leaves the page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (_onDidAppear)
            {
                return;
            }
            // Set before the await, so an appearance during loading doesn't start a second load.
            _onDidAppear = true;
            _isActivePage = true;
            // The screen stays on while the lecture runs; OnExit turns this off.
            DeviceDisplay.KeepScreenOn = true;
            Busy = true;
            try
            {
                await _service.StartLecture();
            }
            catch (Exception ex)
            {
                Busy = false;
                // The missing connection is told apart by message text, as the service reports it
                // as an exception.
                if (ex.Message.Contains(App.NoInternetErrorMessage))
                {
                    await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Close);
                }
                else
                {
                    ex.TrackError("Lesson", _lesson);
                    await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay);
                }
                // The timer was never started on this path, so OnExit only has to end the service
                // before the page is popped.
                OnExit();
                await Navigation.PopAsync();
                return;
            }
            // Started only after a successful load; it keeps running until Timer_Executed returns
            // false.
            Device.StartTimer(TimeSpan.FromMilliseconds(100), Timer_Executed);
        }

        protected override bool OnBackButtonPressed()
        {
            OnExit();
            return base.OnBackButtonPressed();
        }

        private void OnExit()
        {
            _isActivePage = false;
            DeviceDisplay.KeepScreenOn = false;
            _service.OnEnd();
        }

        /// <summary>
        /// Shows the phrase, its words, who speaks and the buttons the lecture status allows.
        /// Returning false stops the timer once the page is left.
        /// </summary>
        private bool Timer_Executed()
        {
            // After OnExit the next tick returns false, so the timer stops within 100 ms of
            // leaving.
            if (!_isActivePage)
            {
                return false;
            }

            var response = _service.OnTeach();
            // No response yet: keep polling without touching the screen.
            if (response == null)
            {
                return true;
            }

            Busy = response.IsBuffering;
            if (response.CurrentPhrase != _phrase)
            {
                _phrase = response.CurrentPhrase;
                PhraseLabel.Text = _phrase?.Text;
                // Null when there is no phrase, which clears both the label and the word list.
                Words = _phrase?.Words.OrderBy(x => x.Index).ToList();
            }

            if (response.Speaker != _speaker)
            {
                _speaker = response.Speaker;
                // The pronunciator shows the lesson's own Pronunciator image and any other speaker
                // the teacher_test image, each loaded from the embedded resource of that name.
                var image = response.Speaker == Speaker.Pronunciator ? _lesson.Pronunciator : "teacher_test";
                SpeakerImage.Source = ImageSource.FromResource($"BridaVan.Quarivan.Client.Images.{image}.png");
                // For the student the picture gives way to the student icon.
                SpeakerImage.IsVisible = response.Speaker != Speaker.student;
                StudentIcon.IsVisible = response.Speaker == Speaker.student;
            }

            // Play shows before the start and while an answer is awaited, so the learner can go on
            // without recording; Record shows only while an answer is awaited and Record stop only
            // while one is being heard.
            PlayButton.IsVisible = response.Status == LectureStatus.NotSet || response.Status == LectureStatus.IsWaitingOnAnswer;
            PauseButton.IsVisible = response.Status == LectureStatus.IsTeaching;
            RecordButton.IsVisible = response.Status == LectureStatus.IsWaitingOnAnswer;
            RecordStopButton.IsVisible = response.Status == LectureStatus.IsListeningToAnswer;
            ForwardButton.IsVisible = response.CanForward;
            // Returns the flag rather than true, so a page left during this tick stops the timer
            // at once.
            return _isActivePage;
        }

        /// <summary>
        /// A denied microphone leaves the learner to go on with Play; a status of Unknown is let
        /// through.
        /// </summary>
        private async void RecordButton_Tapped(object sender, EventArgs e)
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();
            if (status != PermissionStatus.Granted)
            {
                // The request is made only when the permission isn't granted already.
                status = await Permissions.RequestAsync<Permissions.Microphone>();
            }
            if (status != PermissionStatus.Granted && status != PermissionStatus.Unknown)
            {
                await DisplayAlert(App.Name, _text.PermissionDenied, _text.Okay);
                return;
            }

            // False means the service couldn't start recording, which gets its own alert.
            if (!_service.Record())
            {
                await DisplayAlert(App.Name, _text.CantRecord, _text.Okay);
            }
        }

        private async void Word_Tapped(object sender, EventArgs e)
        {
            // Each word view carries its Word as binding context; a tap from any other sender is
            // ignored.
            if (!((sender as BindableObject)?.BindingContext is Word word))
            {
                return;
            }

            // On false the alert names the course's target language in place of the ~ in the
            // message.
            if (!await _service.Pronounce(word))
            {
                await DisplayAlert(App.Name, _text.MissingTargetTextToSpeech.Replace("~", _course.TargetLanguage.ToString()), _text.Okay);
            }
        }

        async void YesReviewButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                await CrossStoreReview.Current.RequestReview(false);
                // Recorded only after the review request returns, so the next lecture end offers
                // sharing instead of a review.
                _service.OnAgreedToRateApp();

                await ReviewGrid.FadeTo(0, 250);
                ReviewGrid.IsVisible = false;
            }
            catch (Exception error)
            {
                // A failure leaves the page, ending the lecture, and then reports the error.
                OnExit();
                await Navigation.PopAsync(true);
                Crashes.TrackError(error);
            }
        }

        async void YesShareButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The link follows the language the course is taught in; the ~ in the title
                // becomes the course title.
                var link = _course.TaughtIn == TaughtIn.English ? App.EnglishShareLink : App.SpanishShareLink;
                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = link,
                    Title = _text.ShareLinkTitle.Replace("~", _course.Title)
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

        #region IDeviceLecturePlayerClient

        /// <summary>
        /// Can be called on every poll inside the last phrase's end window and from the replay's
        /// end, so only the first call prompts: for a review, or to share once the learner agreed.
        /// </summary>
        public void LectureEnded()
        {
            if (_onDidEnd)
            {
                return;
            }
            _onDidEnd = true;

            // Posted to the main thread, since the prompt changes controls and the call can come
            // from the player.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A learner who already agreed to rate is asked to share; any other is asked for a
                // review.
                if (_service.DidAgreeToRateApp())
                {
                    ShareLabel.Text = _text.AskToShare.Replace("~", _course.Title);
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
            });
        }

        public void MediaItemFailed()
        {
            // Only an alert; the lecture is left as the service has it.
            Device.BeginInvokeOnMainThread(() => DisplayAlert(App.Name, _text.MediaFailed, _text.Okay));
        }

        #endregion
    }
}
