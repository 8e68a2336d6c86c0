using System;
using System.Threading.Tasks;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.FlashCards;
using BridaVan.Quarivan.FlashCards.Models;
using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.Shared.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Phone.FlashCards.FlashCardDeck
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlashCardsPage : ContentPage, IFlashCardServiceClient
    {
        private readonly FlashCardService _service;
        private readonly IText _text;
        private bool _isActivePage;
        private bool _busy;

        public double StatusBarHeight => Device.RuntimePlatform == Device.iOS ? 35 : 0;
        public FontSize FontSize => FontSize.Instance;
        public Icons Icons { get; } = new Icons();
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

            _service = new FlashCardService(this, course, chapter, deck);
            _text = Text.Instance;
            Title = chapter.Title;
            NavigationPage.SetHasNavigationBar(this, false);
            Busy = true;
            BindingContext = this;

            var backButtonTapGestureRecognizer = new TapGestureRecognizer();
            backButtonTapGestureRecognizer.Tapped += async (sender, e) =>
            {
                // Leave the deck before popping the page.
                OnExit();
                await Navigation.PopAsync();
            };
            BackButton.GestureRecognizers.Add(backButtonTapGestureRecognizer);

            var stopRecordingTapGestureRecognizer = new TapGestureRecognizer();
            stopRecordingTapGestureRecognizer.Tapped += async (sender, e) =>
            {
                OnExit();
                await Navigation.PopAsync();
            };
            RecordStopButton.GestureRecognizers.Add(stopRecordingTapGestureRecognizer);

            // Loading is posted to the main thread rather than awaited, because a constructor
            // cannot await; the page is built and shown before the deck arrives.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await _service.OnLoad(deck);
                    // Posted again so the busy flag, the active-page flag and the first card run
                    // on the UI thread after the awaited load resumes.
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

                        // A lost connection is matched by message text alone; only other errors
                        // are tracked with the deck.
                        if (ex.Message.Contains(App.NoInternetErrorMessage))
                        {
                            await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Close);
                        }
                        else
                        {
                            ex.TrackError("deck", deck);
                            await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay);
                        }

                        // Every failed load leaves the page once the alert closes.
                        await Navigation.PopAsync();
                    });
                }
            });
        }

        protected override bool OnBackButtonPressed()
        {
            OnExit();
            return base.OnBackButtonPressed();
        }

        private void OnExit()
        {
            _isActivePage = false;
            _service.OnEnd();
        }

        /// <summary>
        /// Moves to the next card of the deck and asks the learner for it.
        /// </summary>
        private async Task NextFlashCard()
        {
            if (_service.NextFlashCard())
                await _service.AskStudent();
        }

        #region IFlashCardServiceClient

        public void MediaItemFailed()
        {
            Device.BeginInvokeOnMainThread(() => DisplayAlert(App.Name, _text.MediaFailed, _text.Okay));
        }

        public void OnWillPlayAnswer()
        {
        }

        public void OnWillReplayStudentsAnswer()
        {
        }

        public void OnDidFlashCardCompleted()
        {
        }

        #endregion
    }
}
