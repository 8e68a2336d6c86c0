/*
 * Runs a flash-card practice session for one deck. The page creates a FlashCardService with itself
 * as the client and loads the deck through it. Each card's words are shown as tappable tiles above
 * a row of controller buttons. Button taps set the local flags and call the service. The service
 * answers through the IFlashCardServiceClient methods, and each of those posts its work to the
 * main thread before it updates the flags and the buttons. The back button, the hardware back
 * press and the failure paths all call OnExit before leaving, so the service is told the session
 * ended.
 */
using System;
using System.Threading.Tasks;
using BridaVan.Quarivan.Client.Phone.FlashCards.FlashCardDeck.Views;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.FlashCards;
using BridaVan.Quarivan.FlashCards.Models;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.Shared.Models;
using Microsoft.AppCenter.Crashes;
using Plugin.StoreReview;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Phone.FlashCards.FlashCardDeck
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlashCardsPage : ContentPage, IFlashCardServiceClient
    {
        private readonly Course _course;
        private readonly FlashCardService _service;
        private readonly IText _text;
        /// <summary>
        /// False until the first card is shown after loading, and false again after OnExit.
        /// OnDidFlashCardCompleted ignores callbacks while it is false, so a late completion after
        /// leaving cannot move the deck.
        /// </summary>
        private bool _isActivePage;
        private bool _busy;
        // A round runs from Record or Play until the card is done; moving or pausing ends it, so
        // the late end of a dropped round does not move the deck on.
        private bool _isRound;
        /// <summary>
        /// These two flags, together with the service's first and last card checks, decide which
        /// buttons ShowButtons reveals. Taps and service callbacks both change them.
        /// </summary>
        private bool _isRecording;
        private bool _isPlaying;

        /// <summary>
        /// The page is its own BindingContext, so the XAML can bind to these properties. The value
        /// is 35 on iOS and 0 on every other platform.
        /// </summary>
        public double StatusBarHeight => Device.RuntimePlatform == Device.iOS ? 35 : 0;
        public FontSize FontSize => FontSize.Instance;
        public Icons Icons { get; } = new Icons();
        /// <summary>
        /// Raising PropertyChanged lets bound views follow the loading state.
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
        /// The page stays Busy until the deck has loaded and shows its first card.
        /// </summary>
        public FlashCardsPage(Course course, Chapter chapter, Deck deck)
        {
            InitializeComponent();

            _course = course;
            // The service gets this page as its client, so its callbacks arrive at the
            // IFlashCardServiceClient region below.
            _service = new FlashCardService(this, course, chapter, deck);
            _text = Text.Instance;
            Title = chapter.Title;
            // BackButton takes the place of the hidden navigation bar, and its tap runs the same
            // OnExit path as the hardware back press.
            NavigationPage.SetHasNavigationBar(this, false);
            Busy = true;
            BindingContext = this;

            var backButtonTapGestureRecognizer = new TapGestureRecognizer();
            backButtonTapGestureRecognizer.Tapped += async (sender, e) =>
            {
                OnExit();
                await Navigation.PopAsync();
            };
            BackButton.GestureRecognizers.Add(backButtonTapGestureRecognizer);

            var stopRecordingTapGestureRecognizer = new TapGestureRecognizer();
            // Stopping does not clear _isRecording here. Only OnWillPlayAnswer clears it, so the
            // stop button stays visible until the service makes that call.
            stopRecordingTapGestureRecognizer.Tapped += (sender, e) => _service.RecordStop();
            RecordStopButton.GestureRecognizers.Add(stopRecordingTapGestureRecognizer);

            AddTap(RecordButton, RecordButton_Tapped);
            AddTap(PlayButton, PlayButton_Tapped);
            AddTap(PauseButton, PauseButton_Tapped);
            AddTap(PreviousButton, PreviousButton_Tapped);
            AddTap(NextButton, NextButton_Tapped);
            AddTap(MuteButton, MuteButton_Tapped);
            // Mute and unmute share one handler, which toggles on the service's current state.
            AddTap(UnMuteButton, MuteButton_Tapped);
            AddTap(YesReviewButton, YesReviewButton_Tapped);
            AddTap(YesShareButton, YesShareButton_Tapped);
            AddTap(NotNowReviewButton, NotNowButton_Tapped);
            AddTap(NotNowShareButton, NotNowButton_Tapped);
            ShowMute();

            // Loading is posted so the constructor returns first. After the await, the success
            // work is posted again so Busy and the first card are set on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await _service.OnLoad(deck);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Busy = false;
                        _isActivePage = true;
                        await NextFlashCard();
                    });
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Busy = false;

                        // A missing connection is recognised by a substring of the exception
                        // message. Any other error is tracked with the deck and shown as a generic
                        // alert.
                        if (ex.Message.Contains(App.NoInternetErrorMessage))
                        {
                            await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Close);
                        }
                        else
                        {
                            ex.TrackError("deck", deck);
                            await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay);
                        }

                        // Whatever the error, the session is ended and the page closes.
                        OnExit();
                        await Navigation.PopAsync();
                    });
                }
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // OnExit runs before the base call, so the service ends even when the base class
            // handles the back press.
            OnExit();
            return base.OnBackButtonPressed();
        }

        private void OnExit()
        {
            _isActivePage = false;
            _service.OnEnd();
        }

        private static void AddTap(View view, EventHandler tapped)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += tapped;
            view.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Moves to the next card of the deck and asks the learner for it.
        /// </summary>
        private async Task NextFlashCard()
        {
            // When the service reports no card to move to, nothing is redrawn and the learner is
            // not asked.
            if (_service.NextFlashCard())
            {
                ShowFlashCard();
                await _service.AskStudent();
            }
        }

        /// <summary>
        /// Shows the current card's words as tiles; tapping a tile pronounces the word.
        /// </summary>
        private void ShowFlashCard()
        {
            // The previous card's tiles are removed before the new ones are added. Each lambda
            // captures its own wordView, so each tile pronounces its own word.
            WordsContent.Children.Clear();
            foreach (var word in _service.GetWords())
            {
                var wordView = new WordView(word);
                AddTap(wordView, async (sender, e) => await _service.Pronounce(wordView.Word));
                WordsContent.Children.Add(wordView);
            }
            ShowButtons();
        }

        /// <summary>
        /// For example, while recording only RecordStopButton shows in the controller, because
        /// Record clears _isPlaying, which hides Pause. While playing, Record, Pause and the move
        /// buttons show, with Previous hidden on the first card.
        /// </summary>
        private void ShowButtons()
        {
            Controller.IsVisible = true;
            RecordButton.IsVisible = !_isRecording;
            RecordStopButton.IsVisible = _isRecording;
            PlayButton.IsVisible = !_isRecording && !_isPlaying;
            PauseButton.IsVisible = _isPlaying;
            PreviousButton.IsVisible = !_isRecording && !_service.IsFirstCard();
            NextButton.IsVisible = !_isRecording && !_service.IsLastCard();
        }

        private void ShowMute()
        {
            MuteButton.IsVisible = !_service.IsMute();
            UnMuteButton.IsVisible = _service.IsMute();
        }

        private void RecordButton_Tapped(object sender, EventArgs e)
        {
            // Recording clears _isPlaying so the pause button is hidden until the answer plays.
            _isRound = true;
            _isRecording = true;
            _isPlaying = false;
            _service.Record();
            ShowButtons();
        }

        private void PlayButton_Tapped(object sender, EventArgs e)
        {
            // _isRecording is left unchanged, because the play button is only visible while it is
            // false.
            _isRound = true;
            _isPlaying = true;
            _service.Play();
            ShowButtons();
        }

        private void PauseButton_Tapped(object sender, EventArgs e)
        {
            // Ending the round means a completion callback for the paused card will not advance
            // the deck.
            _isRound = false;
            _isPlaying = false;
            _service.Pause();
            ShowButtons();
        }

        private async void PreviousButton_Tapped(object sender, EventArgs e)
        {
            // Leaving the card ends its round, so that card's late completion is ignored.
            _isRound = false;
            _isPlaying = false;
            if (_service.PreviousFlashCard())
            {
                ShowFlashCard();
                await _service.AskStudent();
            }
        }

        private async void NextButton_Tapped(object sender, EventArgs e)
        {
            _isRound = false;
            _isPlaying = false;
            // The service is paused before the move, so the current card's audio stops before the
            // next card is asked.
            _service.Pause();
            await NextFlashCard();
        }

        private void MuteButton_Tapped(object sender, EventArgs e)
        {
            if (_service.IsMute())
            {
                _service.UnMute();
            }
            else
            {
                _service.Mute();
            }
            ShowMute();
        }

        /// <summary>
        /// At the end of the deck a learner who already agreed to rate is asked to share instead.
        /// </summary>
        private async Task DeckEnded()
        {
            // The choice rests on the stored agreement. "~" in the text is replaced by the course
            // title.
            if (_service.DidAgreeToRateApp())
            {
                ShareLabel.Text = _text.AskToShare.Replace("~", _course.Title.ToString());
                YesShareButtonLabel.Text = _text.Share;
                NotNowShareButtonLabel.Text = _text.NotNow;
                ShareGrid.IsVisible = true;
                // The grid fades to full opacity over 250 ms. The hide paths fade it back to 0
                // before hiding it, so the next showing fades in again.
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

        private async void YesReviewButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                await CrossStoreReview.Current.RequestReview(false);
                // The agreement is stored only after the review request returns without throwing,
                // so the next deck end asks the learner to share instead.
                _service.OnAgreedToRateApp();

                await ReviewGrid.FadeTo(0, 250);
                ReviewGrid.IsVisible = false;
            }
            catch (Exception error)
            {
                // On failure the page closes, and the error is reported after the navigation.
                OnExit();
                await Navigation.PopAsync(true);
                Crashes.TrackError(error);
            }
        }

        private async void YesShareButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = _course.TaughtIn == TaughtIn.English ? App.EnglishShareLink : App.SpanishShareLink,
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

        private async void NotNowButton_Tapped(object sender, EventArgs e)
        {
            // Whichever grid is showing fades out first, and then both are hidden, so each Not Now
            // button works for either prompt.
            if (ReviewGrid.IsVisible)
                await ReviewGrid.FadeTo(0, 250);
            if (ShareGrid.IsVisible)
                await ShareGrid.FadeTo(0, 250);

            ShareGrid.IsVisible = false;
            ReviewGrid.IsVisible = false;
        }

        #region IFlashCardServiceClient

        public void MediaItemFailed()
        {
            // Service callbacks may come from another thread, so every client method posts its UI
            // work. The alert here is not awaited.
            Device.BeginInvokeOnMainThread(() =>
            {
                _isRound = false;
                _isPlaying = false;
                ShowButtons();
                DisplayAlert(App.Name, _text.MediaFailed, _text.Okay);
            });
        }

        public void OnWillPlayAnswer()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _isRecording = false;
                // Answer playback shows Pause only while a round is still running. After a pause
                // or a move the round is false, so the play button comes back instead.
                _isPlaying = _isRound;
                ShowButtons();
            });
        }

        public void OnWillReplayStudentsAnswer()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // While the learner's own answer replays, the pause button is hidden and the play
                // button shows.
                _isPlaying = false;
                ShowButtons();
            });
        }

        /// <summary>
        /// The card of a round that ran to its end is done: the next card comes, or, after the
        /// last card, the end of the deck.
        /// </summary>
        public void OnDidFlashCardCompleted()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A completion is ignored when the page has been left or the round was ended by a
                // pause, a move or a media failure.
                if (!_isActivePage || !_isRound)
                {
                    return;
                }

                _isRound = false;
                _isPlaying = false;
                // On the last card the buttons are refreshed and the end-of-deck prompt fades in.
                // Otherwise the deck moves to the next card.
                if (_service.IsLastCard())
                {
                    ShowButtons();
                    await DeckEnded();
                }
                else
                {
                    await NextFlashCard();
                }
            });
        }

        #endregion
    }
}
