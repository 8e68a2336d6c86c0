/*
 * A Xamarin.Forms page runs a listening exercise for one chapter. Its sentences appear as cards in
 * a list; picking a card plays that sentence's audio and shows up to four written answers, and
 * tapping an answer submits it to the service, which decides the sound and the next sentence. The
 * constructor wires every tap and starts the load. OnAppearing awaits that load, fills the list,
 * shows the score and starts a 100 ms timer that polls the playing sentence. Progress lives in the
 * service, while the page keeps the shown and playing sentences, and OnExit stops the timer and
 * pauses audio on leaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BridaVan.Quarivan.Client.Phone.Listening.CellViewModels;
using BridaVan.Quarivan.Client.Shared.Controllers;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Listening;
using BridaVan.Quarivan.Listening.Models;
using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.Shared.Models;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Crashes;
using Plugin.StoreReview;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Phone.Listening
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListeningPage : ContentPage
    {
        private readonly Course _course;
        private readonly Chapter _chapter;
        private readonly ListeningService _service;
        private readonly IText _text;
        /// <summary>
        /// One label per answer button, in button order; each label's Parent is its button, which
        /// Translate and AnswerButton_Tapped both rely on.
        /// </summary>
        private readonly Label[] _answerLabels;
        private bool _busy;
        /// <summary>
        /// Set by the first OnAppearing so the load and the timer start only once.
        /// </summary>
        private bool _onDidAppear;
        /// <summary>
        /// Started in the constructor and awaited in OnAppearing, so a load error surfaces there.
        /// </summary>
        private readonly Task<List<Sentence>> _loading;
        /// <summary>
        /// Cleared by OnExit; once false, the timer callback returns false and the timer ends.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// Limits the review prompt to once per page instance, even if the learner finishes again
        /// after starting over.
        /// </summary>
        private bool _didAskForReview;
        private List<SentenceCellViewModel> _sentenceCellViewModels;
        // The sentence whose choices are shown, and the one last played, which Execute is polled
        // with until another one plays.
        private Sentence _sentence;
        private Sentence _playingSentence;

        public double StatusBarHeight => Device.RuntimePlatform == Device.iOS ? 35 : 0;
        public FontSize FontSize => FontSize.Instance;
        public Icons Icons { get; } = new Icons();
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, so the timer
        /// compares before assigning.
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
        /// Assigned once in OnAppearing; later changes refresh single cells through Update instead
        /// of replacing the list.
        /// </summary>
        public List<SentenceCellViewModel> SentenceCellViewModels
        {
            get => _sentenceCellViewModels;
            set
            {
                _sentenceCellViewModels = value;
                OnPropertyChanged(nameof(SentenceCellViewModels));
            }
        }

        /// <summary>
        /// Returns before loading finishes: it builds the service for this course and chapter,
        /// wires the taps and leaves the pending load in _loading.
        /// </summary>
        public ListeningPage(Course course, Chapter chapter)
        {
            InitializeComponent();

            _course = course;
            _chapter = chapter;
            _service = new ListeningService(course, chapter);
            Title = chapter.Title;
            NavigationPage.SetHasNavigationBar(this, false);
            // The page is its own binding context, so bindings resolve against properties such as
            // Busy and SentenceCellViewModels.
            BindingContext = this;

            var backButtonTap = new TapGestureRecognizer();
            backButtonTap.Tapped += async (sender, e) =>
            {
                // OnExit runs before popping so the timer stops and the audio pauses before the
                // page goes.
                OnExit();
                await Navigation.PopAsync(true);
            };
            BackButton.GestureRecognizers.Add(backButtonTap);
            // Only iOS shows this button; elsewhere the system back button goes through
            // OnBackButtonPressed.
            BackButton.IsVisible = Device.RuntimePlatform == Device.iOS;

            _text = Text.Instance;
            SubtitleLabel.Text = _text.ListeningSubtitle;
            FinishedLabel.Text = _text.Finished;
            StartOverButtonLabel.Text = _text.Yes;
            SentencesListView.ItemTemplate = CreateItemTemplate();
            SentencesListView.ItemSelected += SentencesListView_ItemSelected;

            // Index i here matches button i below, so Translate can fill and hide buttons by label
            // index.
            _answerLabels = new[] { AnswerLabel0, AnswerLabel1, AnswerLabel2, AnswerLabel3 };
            foreach (var answerButton in new[] { AnswerButton0, AnswerButton1, AnswerButton2, AnswerButton3 })
            {
                var answerTap = new TapGestureRecognizer();
                answerTap.Tapped += AnswerButton_Tapped;
                answerButton.GestureRecognizers.Add(answerTap);
            }

            var startOverTap = new TapGestureRecognizer();
            startOverTap.Tapped += StartOverButton_Tapped;
            StartOverButton.GestureRecognizers.Add(startOverTap);

            var yesReviewTap = new TapGestureRecognizer();
            yesReviewTap.Tapped += YesReviewButton_Tapped;
            YesReviewButton.GestureRecognizers.Add(yesReviewTap);

            var notNowReviewTap = new TapGestureRecognizer();
            notNowReviewTap.Tapped += async (sender, e) =>
            {
                // Only hides the prompt; _didAskForReview stays set, so this page won't ask again.
                await ReviewGrid.FadeTo(0, 250);
                ReviewGrid.IsVisible = false;
            };
            NotNowReviewButton.GestureRecognizers.Add(notNowReviewTap);

            // The stored sentences are read at once, before the download that the chapter's tile
            // starts at the same time can change them; OnAppearing awaits the rest.
            Busy = true;
            _loading = _service.GetTranslationExam();
        }

        /// <summary>
        /// async void, so every failure must be handled inside; an error alerts and then closes the
        /// page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.SwitchToLightStatusBar();

            // Loads once; the page opens nothing that would make it appear again.
            if (_onDidAppear)
            {
                return;
            }
            _onDidAppear = true;

            try
            {
                var sentences = await _loading;
                SentenceCellViewModels = sentences.Select(x => new SentenceCellViewModel(x)).ToList();
                UpdateScore();
                // A chapter whose sentences are all passed opens straight on the finished panel.
                FinishedLayout.IsVisible = _service.GetNextSentence() == null;

                _isActive = true;
                // Device.StartTimer calls back on the main thread every 100 ms until the callback
                // returns false.
                Device.StartTimer(TimeSpan.FromMilliseconds(100d), Execute_TimerTick);
            }
            catch (Exception e)
            {
                // Cleared before the alert so the busy overlay is gone while the dialog shows; the
                // finally block repeats it.
                Busy = false;
                // As on the other pages: a missing connection is recognised only by the message
                // text; every other error is tracked. Either way the page closes after the alert.
                if (e.Message.Contains(App.NoInternetErrorMessage))
                {
                    await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Close);
                }
                else
                {
                    e.TrackError("Chapter", _chapter);
                    await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay);
                }
                await Navigation.PopAsync();
            }
            finally
            {
                Busy = false;
            }
        }

        /// <summary>
        /// Polls the playing sentence: Execute pauses the audio at the sentence's end and reports
        /// buffering, which the Busy overlay shows. Stops when the page is left.
        /// </summary>
        private bool Execute_TimerTick()
        {
            // Returning false ends the timer for good, since OnAppearing starts it only on the
            // first appearance.
            if (!_isActive)
            {
                return false;
            }
            // Nothing is polled until the first sentence has played.
            if (_playingSentence != null)
            {
                var buffering = _service.Execute(_playingSentence);
                if (buffering != Busy)
                {
                    Busy = buffering;
                }
            }
            return true;
        }

        private void SentencesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is SentenceCellViewModel cellViewModel))
            {
                return;
            }
            // Clearing the selection lets the same card be picked again; the null selection this
            // raises is dropped by the type check above.
            SentencesListView.SelectedItem = null;
            Translate(cellViewModel.Sentence);
        }

        /// <summary>
        /// Plays the sentence and shows its four choices.
        /// </summary>
        private void Translate(Sentence sentence)
        {
            // Setting _sentence arms AnswerButton_Tapped for this sentence until an answer clears
            // it.
            _sentence = sentence;
            // Play does nothing while audio still plays, and the pause is itself posted to the
            // main thread, so the play is posted after it.
            _service.Pause();
            Device.BeginInvokeOnMainThread(() =>
            {
                _service.Play(sentence);
                _playingSentence = sentence;
            });

            // The answers keep the service's order, answer i going on button i.
            var answers = _service.GetListOfAnswers(sentence);
            for (var i = 0; i < _answerLabels.Length; i++)
            {
                // A chapter with fewer than four answers leaves the buttons after them hidden.
                _answerLabels[i].Text = i < answers.Count ? answers[i] : null;
                ((View)_answerLabels[i].Parent).IsVisible = i < answers.Count;
            }
            // The title's [x] placeholder takes the speaker's name.
            TranslateLabel.Text = _text.ListeningTitle.Replace("[x]", sentence.Speaker);
            FinishedLayout.IsVisible = false;
            AnswersLayout.IsVisible = true;
        }

        private void AnswerButton_Tapped(object sender, EventArgs e)
        {
            // One answer per showing: the choices stay up until the next sentence replaces them.
            var sentence = _sentence;
            if (sentence == null)
            {
                return;
            }
            _sentence = null;

            // The tapped button is found by comparing each label's parent with the sender.
            var answer = _answerLabels.First(x => x.Parent == sender).Text;
            // The result of SubmitAnswer picks which sound plays.
            if (_service.SubmitAnswer(answer, sentence))
            {
                _service.PlayRight();
            }
            else
            {
                _service.PlayWrong();
            }
            // Only the answered sentence's card is refreshed, matched by Id, before the score is
            // relabelled.
            _sentenceCellViewModels.First(x => x.Sentence.Id == sentence.Id).Update();
            UpdateScore();

            // Unanswered sentences first, then the failed ones again; none left means all passed.
            var next = _service.GetNextSentence();
            if (next != null)
            {
                Translate(next);
                return;
            }
            // No sentence is left to show, so the choices give way to the finished panel and the
            // review prompt may follow.
            AnswersLayout.IsVisible = false;
            FinishedLayout.IsVisible = true;
            AskForReview();
        }

        private void UpdateScore()
        {
            // For example, 3 passed, 1 failed and 10 in total give "Correct 3   Wrong 1   Total
            // 10", using the localised words and three spaces between groups.
            var score = _service.GetScore();
            ScoreLabel.Text = $"{_text.Correct} {score.Passed}   {_text.Wrong} {score.Failed}   {_text.Total} {score.Total}";
        }

        private void StartOverButton_Tapped(object sender, EventArgs e)
        {
            // The service resets progress, so every card is refreshed, not just one; no sentence
            // starts until the learner picks a card.
            _service.StartOver();
            foreach (var cellViewModel in _sentenceCellViewModels)
            {
                cellViewModel.Update();
            }
            UpdateScore();
            FinishedLayout.IsVisible = false;
        }

        /// <summary>
        /// The review prompt of the reading page, asked once a page and only of a learner who has
        /// not agreed to rate the app yet.
        /// </summary>
        private async void AskForReview()
        {
            if (_didAskForReview || _service.DidAgreeToRateApp())
            {
                return;
            }
            // Set before the fade so a second call during the animation returns early.
            _didAskForReview = true;

            ReviewLabel.Text = _text.AskForReview;
            YesReviewButtonLabel.Text = _text.Yes;
            NotNowReviewButtonLabel.Text = _text.NotNow;
            // Made visible at once and then faded in; both buttons fade it back out and hide it.
            ReviewGrid.IsVisible = true;
            await ReviewGrid.FadeTo(1, 250);
        }

        private async void YesReviewButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                await CrossStoreReview.Current.RequestReview(false);
                // Recorded only once the request returns without throwing, so a failed request
                // leaves DidAgreeToRateApp unchanged.
                _service.OnAgreedToRateApp();

                await ReviewGrid.FadeTo(0, 250);
                ReviewGrid.IsVisible = false;
            }
            catch (Exception error)
            {
                // As on the reading page, a failed review request leaves the page.
                OnExit();
                await Navigation.PopAsync(true);
                // The error is tracked only after the page has popped.
                Crashes.TrackError(error);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // OnExit runs before the default back handling so polling and audio stop on the system
            // back button too.
            OnExit();
            return base.OnBackButtonPressed();
        }

        private void OnExit()
        {
            // Neither the timer nor the audio starts again for this page, since OnAppearing loads
            // only once.
            _isActive = false;
            _service.Pause();
        }

        /// <summary>
        /// Each card binds to its SentenceCellViewModel's ImageSource, Name, Icon, IconColor and
        /// FontSize.TwentyEight; only layout and colours are fixed here.
        /// </summary>
        private static DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ExtendedViewCell();
                cell.SetValue(ExtendedViewCell.SelectedBackgroundColorProperty, Color.Transparent);

                var frame = new Frame
                {
                    CornerRadius = 12f,
                    HasShadow = false,
                    Margin = new Thickness(31, 27, 31, 0),
                    BorderColor = Color.Transparent,
                    Padding = new Thickness(0),
                    HeightRequest = 81
                };
                // ColorFour and ColorTwo are dynamic resources, so a theme change recolours cards
                // already shown.
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorFour");

                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                // Columns of 65, the rest and 45 hold image, name and icon; the image is
                // end-aligned so it sits beside the name.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });

                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 50,
                    HeightRequest = 50,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                image.SetBinding(CachedImage.SourceProperty, "ImageSource");
                grid.Children.Add(image);

                var nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(6, 0)
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.SetDynamicResource(Label.TextColorProperty, "ColorTwo");
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.FontSizeProperty, "FontSize.TwentyEight");
                grid.Children.Add(nameLabel);

                var icon = new FontAwesome();
                icon.SetBinding(Label.TextProperty, "Icon");
                Grid.SetColumn(icon, 2);
                icon.Family = FontAwesomeFamily.Solid;
                icon.SetBinding(Label.FontSizeProperty, "FontSize.TwentyEight");
                icon.SetBinding(Label.TextColorProperty, "IconColor");
                icon.HorizontalOptions = LayoutOptions.Start;
                icon.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(icon);

                frame.Content = grid;
                cell.View = frame;
                return cell;
            });
        }
    }
}
