using System;
using BridaVan.Quarivan.FlashCards;
using BridaVan.Quarivan.FlashCards.Models;
using BridaVan.Quarivan.Shared.Extensions;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Phone.FlashCards.FlashCardDeck
{
    public partial class FlashCardsPage : ContentPage, IFlashCardServiceClient
    {
        /// <summary>
        /// Protected constructor: the page is built through a subclass, which supplies the deck and
        /// the service behind _service.
        /// </summary>
        protected FlashCardsPage(Deck deck)
        {
            InitializeComponent();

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
    }
}
