/*
 * Shows one chapter's flash-card decks as a list, loads them off the UI thread and opens the deck
 * the user picks. The constructor wires the tap handlers, turns on the spinner and starts GetDecks
 * on a new thread. GetDecks builds the cell view models, marks the first deck bookmarked and
 * publishes a copy on the main thread; if loading fails it shows an alert and leaves the page. A
 * row selection is guarded by _isNavigating, and on Android without microphone permission it first
 * shows a permission prompt whose accept and deny handlers finish or cancel that navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BridaVan.Quarivan.Client.Phone.FlashCards.Decks.CellViewModels;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.FlashCards;
using BridaVan.Quarivan.FlashCards.Models;
using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.Shared.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Phone.FlashCards.Decks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DecksPage : ContentPage
    {
        private readonly Chapter _chapter;
        private readonly Course _course;
        private readonly FlashCardService _service;
        private bool _busy;
        /// <summary>
        /// Set when a row is chosen and cleared when navigation ends or the permission prompt is
        /// dismissed; while it is true, further selections are ignored.
        /// </summary>
        private bool _isNavigating;
        /// <summary>
        /// Remembered so AcceptPermissionsButton_Tapped knows which deck to open after the prompt
        /// closes.
        /// </summary>
        private DeckCellViewModel _selectedCellViewModel;
        public IText _text;
        /// <summary>
        /// Working list that GetDecks fills and NavigateToDeck searches for the bookmark; the bound
        /// DeckCellViewModels property receives a copy of it.
        /// </summary>
        private List<DeckCellViewModel> _deckCellViewModels;

        public DecksPage(Course course, Chapter chapter)
        {
            InitializeComponent();

            _text = Text.Instance;
            NavigationPage.SetHasNavigationBar(this, false);
            Title = chapter.Title;

            _chapter = chapter;
            _course = course;
            _service = new FlashCardService();

            _deckCellViewModels = new List<DeckCellViewModel>();
            Icons = new Icons();

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The back button pops this page; it is shown only on iOS.
            tapGestureRecognizer.Tapped += async (sender, e) => await Navigation.PopAsync();
            BackButton.GestureRecognizers.Add(tapGestureRecognizer);
            BackButton.IsVisible = Device.RuntimePlatform == Device.iOS;

            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += AcceptPermissionsButton_Tapped;
            AcceptPermissionsButton.GestureRecognizers.Add(tapGestureRecognizer);

            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += DenyPermissionsButton_Tapped;
            DenyPermissionsButton.GestureRecognizers.Add(tapGestureRecognizer);

            // The page's XAML bindings resolve against this page's own properties.
            BindingContext = this;

            DecksListView.ItemSelected += DecksListView_ItemSelected;

            // Busy stays on until the finally block in GetDecks clears it on the main thread.
            Busy = true;

            var thread = new System.Threading.Thread(GetDecks);
            thread.Start();
        }

        /// <summary>
        /// Top padding of 35 on iOS and 0 on other platforms.
        /// </summary>
        public double StatusBarHeight => Device.RuntimePlatform == Device.iOS
            ? 35
            : 0;

        public FontSize FontSize => FontSize.Instance;
        public bool Busy
        {
            get => _busy;
            set
            {
                _busy = value;
                OnPropertyChanged(nameof(Busy));
            }
        }

        public List<DeckCellViewModel> DeckCellViewModels
        {
            get => _deckCellViewModels;
            set
            {
                _deckCellViewModels = value;
                OnPropertyChanged(nameof(DeckCellViewModels));
            }
        }

        public Icons Icons { get; }

        private async void DenyPermissionsButton_Tapped(object sender, EventArgs e)
        {
            // Clearing the flag cancels the pending navigation, so another row can be chosen.
            _isNavigating = false;

            await PermissionsGrid.FadeTo(0, 250);
            PermissionsGrid.IsVisible = false;
        }

        private async void AcceptPermissionsButton_Tapped(object sender, EventArgs e)
        {
            // If permission is not yet granted, the system is asked for it.
            var microphoneGranted = await Permissions.CheckStatusAsync<Permissions.Microphone>();

            if (microphoneGranted != PermissionStatus.Granted)
            {
                microphoneGranted = await Permissions.RequestAsync<Permissions.Microphone>();
            }

            await PermissionsGrid.FadeTo(0, 250);
            PermissionsGrid.IsVisible = false;

            // Set by DecksListView_ItemSelected before the prompt was shown.
            var deck = _selectedCellViewModel.Deck;

            // Navigation proceeds when the status is Granted or Unknown; for example, Denied ends
            // here without opening the deck.
            if (microphoneGranted != PermissionStatus.Granted
                && microphoneGranted != PermissionStatus.Unknown)
            {
                _isNavigating = false;
                return;
            }

            await NavigateToDeck(deck, _selectedCellViewModel);

            _isNavigating = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.SwitchToLightStatusBar();
        }

        private async void DecksListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again with no item, and this
            // check ignores that call.
            if (!(e.SelectedItem is DeckCellViewModel cellViewModel))
            {
                return;
            }

            if (_isNavigating)
            {
                return;
            }

            _isNavigating = true;
            _selectedCellViewModel = cellViewModel;
            // Clearing the selection lets the same row be tapped again later.
            DecksListView.SelectedItem = null;

            Analytics.TrackEvent($"{_course.Title} {cellViewModel.Title} - {Title}");

            // The microphone check runs only on Android; on other platforms the deck opens
            // directly.
            if (Device.RuntimePlatform == Device.Android)
            {
                var microphoneGranted = await Permissions.CheckStatusAsync<Permissions.Microphone>();

                if (microphoneGranted != PermissionStatus.Granted)
                {
                    // The spinner is hidden while the prompt is shown. Returning here leaves
                    // _isNavigating true until Accept or Deny is tapped.
                    Busy = false;
                    PermissionsLabel.Text = _text.MicrophonePermission;
                    AcceptPermissionsButtonLabel.Text = _text.Accept;
                    DenyPermissionsButtonLabel.Text = _text.Deny;

                    PermissionsGrid.IsVisible = true;

                    await PermissionsGrid.FadeTo(1, 250);
                    return;
                }
            }

            Busy = true;
            var deck = cellViewModel.Deck;

            await NavigateToDeck(deck, cellViewModel);

            Busy = false;
            _isNavigating = false;
        }

        private async System.Threading.Tasks.Task NavigateToDeck(Deck deck,
            DeckCellViewModel cellViewModel)

        {
            // Keeps at most one cell bookmarked: the old mark is cleared before the new deck is
            // marked.
            var oldBookmarkedViewModel = _deckCellViewModels.FirstOrDefault(x => x.IsBookmarked);

            if (oldBookmarkedViewModel != null)
            {
                oldBookmarkedViewModel.IsBookmarked = false;
            }

            cellViewModel.IsBookmarked = true;
            // The service records the opened deck before the cards page is pushed.
            _service.OnOpened(_course, _chapter, deck);
            await Navigation.PushAsync(new FlashCardDeck.FlashCardsPage(_course, _chapter, deck));
        }

        /// <summary>
        /// async void on a plain thread: the await inside can finish on any thread, so the list,
        /// the spinner and the error path hop to the main thread.
        /// </summary>
        private async void GetDecks()
        {
            try
            {
                var deckModels = await _service.GetDecks(_course, _chapter);
                // Only the first deck in Index order starts bookmarked; with Index 0, 1 and 2,
                // only Index 0 is marked true.
                var isBookmarked = true;
                _deckCellViewModels = new List<DeckCellViewModel>();

                foreach (var deckModel in deckModels.OrderBy(x => x.Index))
                {
                    var viewModel = new DeckCellViewModel(deckModel, isBookmarked);

                    _deckCellViewModels.Add(viewModel);

                    isBookmarked = false;
                }

                // Bound properties are changed only on the main thread, and a new list instance is
                // assigned so the binding sees a changed value.
                Device.BeginInvokeOnMainThread(() => DeckCellViewModels = new List<DeckCellViewModel>(_deckCellViewModels));
            }
            catch (Exception e) // some error occurred
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Busy = false;

                    // An error whose message contains the no-internet text gets a connection alert
                    // and is not tracked. Any other error is tracked with the chapter before a
                    // generic alert is shown.
                    if (e.Message.Contains(App.NoInternetErrorMessage))
                    {
                        await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Close);
                    }
                    else
                    {
                        e.TrackError("Chapter", _chapter);
                        await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay);
                    }

                    // The page is popped after either alert, so the user is not left on an empty
                    // list.
                    await Navigation.PopAsync();
                });
            }
            finally
            {
                // Runs whether loading succeeded or failed, so the spinner started in the
                // constructor is always turned off.
                Device.BeginInvokeOnMainThread(() => Busy = false);
            }
        }
    }
}
