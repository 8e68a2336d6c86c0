/*
 * Runs a spoken test screen on top of TestsService. Loading happens on a background thread, and
 * then a 100 ms timer repeatedly calls the service's Execute. Each tick's state drives the teacher
 * and pronunciator cross-fade, the blinking record button and the busy flag. Tapping record, after
 * permission checks, starts listening; a recognized phrase is submitted, the score labels and
 * percent images are redrawn, and feedback plays before either moving on or replaying the correct
 * answer. The shared _isActivePage flag, cleared by OnExit, stops the timer and silences late
 * callbacks. At the end of the test a dialog either restarts it or leaves the page.
 */
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Shared.Device;
using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Tests;
using BridaVan.Quarivan.Speaking.Tests.Device;
using BridaVan.Quarivan.Speaking.Tests.Enums;
using BridaVan.Quarivan.Speaking.Tests.Models;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Phone.Speaking.Tests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestPage : ContentPage, ISpeechRecognitionParent, IDevicePlayerClient
    {
        private readonly TestsService _service;
        private readonly IText _text;
        /// <summary>
        /// Set true in OnAppearing and false in OnExit; the timer keeps running only while it is
        /// true.
        /// </summary>
        private bool _isActivePage = false;
        /// <summary>
        /// True from construction until OnLoad succeeds, so timer ticks do nothing until the
        /// questions exist.
        /// </summary>
        private bool _isLoading;
        private bool _busy;
        /// <summary>
        /// Guards OnEndOfTest so the 100 ms timer cannot open a second end dialog while the first
        /// is still showing.
        /// </summary>
        private bool _onDidEnd;
        /// <summary>
        /// The last state drawn by DisplaySpeaker; the fades run only when the service state
        /// differs from it.
        /// </summary>
        private TestState _state;
        private bool _isAnimatingRecordButton;

        /// <summary>
        /// Bound from the page layout through BindingContext = this; on iOS it reserves 35 units
        /// for the status bar.
        /// </summary>
        public double StatusBarHeight => Device.RuntimePlatform == Device.iOS ? 35 : 0;
        public FontSize FontSize => FontSize.Instance;
        public Icons Icons { get; }
        /// <summary>
        /// Raises a change notification so the bound layout follows Busy, which the timer sets from
        /// the service's buffering flag.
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

        public TestPage(Course course, SpeakingChapter chapter, Test test, string title)
        {
            InitializeComponent();
            // The page is passed twice, as the speech recognition parent and as the player client,
            // so the service reports back through the interface methods below.
            _service = new TestsService(this, this, course, chapter, test);
            // Stops the screen from sleeping during the test; OnExit turns this off again.
            DeviceDisplay.KeepScreenOn = true;
            _text = Text.Instance;
            NavigationPage.SetHasNavigationBar(this, false);
            Icons = new Icons();
            Title = title;
            BindingContext = this;


            var tap = new TapGestureRecognizer();
            tap.Tapped += async (sender, e) =>
            {
                await Navigation.PopAsync();
                OnExit();
            };
            BackButton.GestureRecognizers.Add(tap);
            // The visual back button appears only on iOS, while other platforms leave through
            // OnBackButtonPressed.
            BackButton.IsVisible = Device.RuntimePlatform == Device.iOS;

            tap = new TapGestureRecognizer();
            tap.Tapped += RecordButton_Tapped;
            RecordButton.GestureRecognizers.Add(tap);

            tap = new TapGestureRecognizer();
            tap.Tapped += RecordStopButton_Tapped;
            RecordStopButton.GestureRecognizers.Add(tap);

            tap = new TapGestureRecognizer();
            tap.Tapped += TeacherGrid_Tapped;
            TeacherGrid.GestureRecognizers.Add(tap);

            TeacherImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.teacher_test.png");
            RecordButtonBackgroundImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.LightBlueCircle.png");
            RecordButtonImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.DarkBlueCircle.png");
            RecordStopButtonImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.DarkRedCircle.png");
            RecordButtonHightlightImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.GreenCircle.png");
            GreedDotImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.GreenDot.png");
            RedDotImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.RedDot.png");
            DarkBlueDotImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.DarkBlueDot.png");
            // The pronunciator picture is chosen by the test's Pronunciator value, so each value
            // needs an embedded image with that name.
            PronunciatorImage.Source = ImageSource.FromResource($"BridaVan.Quarivan.Client.Images.{test.Pronunciator}.png");
            // Busy blocks record taps and _isLoading blocks timer work until the load below
            // finishes.
            Busy = true;
            _isLoading = true;

            new Thread(async () =>
            {
                try
                {
                    await _service.OnLoad();
                    // The first question is posted to the main thread. SetScore posts its own
                    // label updates, so it can be called from this thread.
                    Device.BeginInvokeOnMainThread(NextQuestion);
                    SetScore();
                    Busy = false;
                    _isLoading = false;
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {

                        Busy = false;
                        // A message containing the app's no-internet text gets the connection
                        // alert; any other error is tracked with the test and shown as unexpected.
                        // Both cases then close the page.
                        if (ex.Message.Contains(App.NoInternetErrorMessage))
                        {
                            await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Close);
                        }
                        else
                        {
                            ex.TrackError("Test", test);
                            await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay);
                        }
                        OnExit();
                        await Navigation.PopAsync();
                    });
                }
            }).Start();
        }

        protected override bool OnBackButtonPressed()
        {
            // Ends the service before the platform pops the page.
            OnExit();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Stops the timer loop on its next tick, ends the service and lets the screen sleep again.
        /// Exceptions are swallowed so leaving the page never throws.
        /// </summary>
        private void OnExit()
        {
            try
            {
                _isActivePage = false;
                DeviceDisplay.KeepScreenOn = false;
                _service.OnEnd();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Tapping the teacher asks the service to play again.
        /// </summary>
        private void TeacherGrid_Tapped(object sender, EventArgs e)
        {
            _service.Play();
        }

        private void NextQuestion()
        {
            // When the service reports no further question, the test is treated as finished.
            var success = _service.NextQuestion();
            if (success)
            {
                return;
            }

            OnEndOfTest();
        }

        private async void OnEndOfTest()
        {
            if (_onDidEnd)
            {
                return;
            }
            _onDidEnd = true;
            // Choosing Yes restarts the test on this page; choosing No ends the service and
            // leaves.
            var exit = await DisplayAlert(App.Name, _text.Finished, _text.Yes, "No");
            if (!exit)
            {
                OnExit();
                await Navigation.PopAsync();
                return;
            }
            // Busy stays set after a restart until a timer tick copies the service's buffering
            // flag into it.
            Busy = true;
            _service.StartOver();
            SetScore();
            NextQuestion();
            // Cleared only after the restart so that a later end of test can show the dialog
            // again.
            _onDidEnd = false;
        }

        /// <summary>
        /// Timer callback for Device.StartTimer: returning false stops the timer. Once the page is
        /// inactive, the service is paused and the loop ends.
        /// </summary>
        private bool Timer_Executed()
        {
            if (!_isActivePage)
            {
                _service.Pause();
                return false;
            }

            if (_isLoading)
            {
                // While loading, the tick only keeps the timer alive.
                return _isActivePage;
            }

            var response = _service.Execute();

            // OnAnimateRecordButton returns at once if a blink loop is already running, so calling
            // it on every tick is harmless.
            if (_service.State == TestState.IsListeningToAnswer)
            {
                OnAnimateRecordButton();
            }


            DisplaySpeaker();

            // Buffering in the service shows as the page's busy state, which also blocks record
            // taps.
            Busy = response.IsBuffering;

            if (response.EndOfTest)
            {
                OnEndOfTest();
            }

            // OnExit may have run during this tick, so the flag is checked again before the timer
            // is allowed to continue.
            if (!_isActivePage)
            {
                _service?.Pause();
            }
            return _isActivePage;
        }

        private void DisplaySpeaker()
        {
            if (_state == _service.State)
            {
                return;
            }
            _state = _service.State;
            Device.BeginInvokeOnMainThread(async () =>
            {
                Task teacherFade = null;
                Task pronunciatorFade = null;
                // During correction the pronunciator fades in over the teacher. Every other state
                // shows the teacher, with both fades lasting 250 ms and running together.
                if (_state == TestState.IsCorrectingStudent)
                {
                    teacherFade = TeacherImage.FadeTo(0, 250, Easing.SinInOut);
                    pronunciatorFade = PronunciatorImage.FadeTo(1, 250, Easing.SinInOut);
                }
                else
                {
                    teacherFade = TeacherImage.FadeTo(1, 250, Easing.SinInOut);
                    pronunciatorFade = PronunciatorImage.FadeTo(0, 250, Easing.SinInOut);
                }
                await Task.WhenAll(teacherFade, pronunciatorFade);
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _isActivePage = true;

            // Starts a new 100 ms loop each time the page appears. Each loop stops after
            // _isActivePage turns false.
            Device.StartTimer(TimeSpan.FromMilliseconds(100), Timer_Executed);

            new AndroidStyleHelper().UpdateStatusBar(new RGBColor(RGBColor.Selected.Color4), false);
            new iOSStatusBarHelper().UpdateStatusBar(false);
        }

        private void RecordStopButton_Tapped(object sender, EventArgs e)
        {
            // The buttons are swapped back before recording ends.
            RecordButton.IsVisible = true;
            RecordStopButton.IsVisible = false;
            _service.EndRecording();
        }

        private async void RecordButton_Tapped(object sender, EventArgs e)
        {
            // Taps are ignored while loading or buffering.
            if (Busy)
            {
                return;
            }

            if(Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the microphone permission is checked and requested first. A result of
                // Unknown is let through like Granted.
                var microphoneStatus = await Permissions.CheckStatusAsync<Permissions.Microphone>();
                if (microphoneStatus != PermissionStatus.Granted)
                {
                    microphoneStatus = await Permissions.RequestAsync<Permissions.Microphone>();
                }
                if (microphoneStatus != PermissionStatus.Granted && microphoneStatus != PermissionStatus.Unknown)
                {
                    await DisplayAlert(App.Name, _text.MicrophoneIsRequired, _text.Close);
                    return;
                }
            }

            // Speech recognition permission is checked on every platform.
            var status = await Permissions.CheckStatusAsync<Permissions.Speech>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Speech>();
                if (status == PermissionStatus.Granted || status == PermissionStatus.Unknown)
                {
                    return;
                }
            }

            // Only a definite refusal stops the tap with an alert; Unknown is treated like
            // Granted.
            if (status != PermissionStatus.Granted && status != PermissionStatus.Unknown)
            {
                await DisplayAlert(App.Name, _text.SpeechRecognitionIsRequired, _text.Close);
                return;
            }

            // Starts listening, and the record button is replaced by the stop button.
            _service.OnListenToAnswer();
            RecordButton.IsVisible = false;
            RecordStopButton.IsVisible = true;
        }

        public async void OnSpeechRecognitionCompleted(string phrase)
        {
            // The buttons are restored first so that an empty or late result still leaves the
            // record button usable.
            RecordButton.IsVisible = true;
            RecordStopButton.IsVisible = false;

            if (String.IsNullOrWhiteSpace(phrase))
            {
                return;
            }

            if (!_isActivePage)
            {
                return;
            }

            // The score is redrawn right after submitting, before the feedback animation plays.
            var correctlyAnswered = _service.SubmitAnswer(phrase);
            SetScore();

            if (correctlyAnswered)
            {
                await OnAnsweredCorrectly();
                NextQuestion();
            }
            else
            {
                // A wrong answer stays on the same question and then plays the correct answer. A
                // right answer moves on after the success overlay.
                await OnAnsweredIncorrectly();
                _service.PlayCorrectAnswer();
            }
        }

        public async void OnSpeechRecognitionError()
        {
            // Leaving the page ends the recording, which must not alert on the page below.
            if (!_isActivePage)
            {
                return;
            }
            await DisplayAlert(App.Name, _text.SpeechRecognitionFailed, _text.Okay);
        }

        private void SetScore()
        {
            // total is zero only when there are no questions. In that case correct and failed are
            // also zero, so neither percent division runs.
            decimal total = _service.Questions.Count;
            decimal correct = _service.Questions.Count(x => x.Status == QuestionStatus.Passed);
            decimal failed = _service.Questions.Count(x => x.Status == QuestionStatus.Failed);

            var imagePassedPercent = "000";
            var imageFailedPercent = "000";

            if (correct > 0)
            {
                // Example: 1 correct of 3 gives 33.33, rounded to 33, padded with "0" to "033".
                // All correct gives 100, with no padding.
                var passedPercent = Math.Round(correct / total * 100M);
                if (passedPercent < 10)
                {
                    imagePassedPercent = "00";
                }
                else if (passedPercent < 100)
                {
                    imagePassedPercent = "0";
                }
                else
                {
                    imagePassedPercent = "";
                }
                // The percent is rounded first (halves to even), so the padding fits its digits:
                // 2 of 21 (9.5 %) gives "010".
                imagePassedPercent += Convert.ToInt16(passedPercent).ToString();
            }

            if (failed > 0)
            {
                // Same three-digit padding as the passed percent. Example: 1 failed of 20 gives 5,
                // which becomes "005".
                var failedPercent = Math.Round(failed / total * 100M);
                if (failedPercent < 10)
                {
                    imageFailedPercent = "00";
                }
                else if (failedPercent < 100)
                {
                    imageFailedPercent = "0";
                }
                else
                {
                    imageFailedPercent = "";
                }
                imageFailedPercent += Convert.ToInt16(failedPercent).ToString();
            }


            Device.BeginInvokeOnMainThread(() =>
            {
                TotalTotalLabel.Text = total.ToString();
                TotalLabel.Text = _text.Total;
                TotalCorrectLabel.Text = correct.ToString();
                CorrectLabel.Text = _text.Correct;
                TotalWrongLabel.Text = failed.ToString();
                WrongLabel.Text = _text.Wrong;
                // The images are chosen by the padded percent, from "000" to "100", so an embedded
                // image must exist for every value in that range.
                WrongCircleImage.Source = ImageSource.FromResource($"BridaVan.Quarivan.Client.Images.PercentWrong.Wrong_{imageFailedPercent}.png");
                CorrectCircleImage.Source = ImageSource.FromResource($"BridaVan.Quarivan.Client.Images.PercentCorrect.Correct_{imagePassedPercent}.png");
            });

        }

        private async Task OnAnsweredIncorrectly()
        {
            _service.PlayWrong();
            // The view shakes with shrinking swings of 15, 10 and 5 units, each lasting 50 ms,
            // which takes about 300 ms in total.
            uint timeout = 50;
            FailedView.IsVisible = true;
            await FailedView.FadeTo(1, 250, Easing.SinOut);
            await RootView.TranslateTo(-15, 0, timeout);
            await RootView.TranslateTo(+15, 0, timeout);
            await RootView.TranslateTo(-10, 0, timeout);
            await RootView.TranslateTo(+10, 0, timeout);
            await RootView.TranslateTo(-5, 0, timeout);
            await RootView.TranslateTo(+5, 0, timeout);
            await FailedView.FadeTo(0, 250, Easing.SinOut);
            FailedView.IsVisible = false;
            // The last swing ends at +5, so the offset is reset to center the view.
            RootView.TranslationX = 0;
        }

        private async Task OnAnsweredCorrectly()
        {
            _service.PlayRight();
            SuccessView.IsVisible = true;
            await SuccessView.FadeTo(1, 250, Easing.SinOut);
            // The success overlay fades in over 250 ms, stays for 500 ms and fades out over 250
            // ms.
            await Task.Delay(500);
            await SuccessView.FadeTo(0, 250, Easing.SinOut);
            SuccessView.IsVisible = false;
        }

        /// <summary>
        /// The flag is checked here but set only once the main-thread callback runs. The highlight
        /// blinks once a second for as long as the service stays in IsListeningToAnswer, and the
        /// icons are swapped back when it leaves that state.
        /// </summary>
        public void OnAnimateRecordButton()
        {
            if (_isAnimatingRecordButton)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                _isAnimatingRecordButton = true;
                RecordButtonIcon.IsVisible = true;
                RecordButtonIconSlash.IsVisible = false;
                // Each round takes two seconds, so the icons can lag up to two seconds behind the
                // end of listening.
                while (_service.State == TestState.IsListeningToAnswer)
                {

                    RecordButtonHightlightImage.IsVisible = true;
                    await Task.Delay(1000);
                    RecordButtonHightlightImage.IsVisible = false;
                    await Task.Delay(1000);
                }
                _isAnimatingRecordButton = false;
                RecordButtonIcon.IsVisible = false;
                RecordButtonIconSlash.IsVisible = true;
            });
        }

        public void MediaItemFailed()
        {
            // Shows the media failure alert without awaiting it.
            this.DisplayAlert(App.Name, _text.MediaFailed, _text.Okay);
        }

    }
}
