/*
 * Shows the current course's reading stories as a list and plays one story at a time through a
 * ReadingService. When a story ends, the page moves on to the next downloaded story, and it
 * fetches the next not-yet-downloaded one ahead of time. The constructor picks the course from the
 * user settings and then fills the list in two passes: first from _curriculaService.GetChapters on
 * a background thread, then from DownloadChapters. Play, Download and a 100 ms timer share the
 * fields _readingService, _selectedCellView, _words and _isLoading. The timer copies the
 * narration's playing state onto the selected cell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Client.Phone.PlayLists.CellViewModels;

using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Extensions;

using BridaVan.Quarivan.Curricula;
using BridaVan.Quarivan.Reading;
using BridaVan.Quarivan.Reading.Models;
using BridaVan.Quarivan.Reading.Device;

namespace BridaVan.Quarivan.Client.Phone.PlayLists
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayListPage : ContentPage, IReadingServiceClient, IDeviceStoryPlayerClient
    {
        private TaughtIn _taughtIn;
        private Course _course;
        /// <summary>
        /// Words of the current story. Play or Download sets them, and each timer tick passes them
        /// to GetNarration.
        /// </summary>
        private List<Word> _words;
        private readonly CurriculaService _curriculaService;
        /// <summary>
        /// Service for the selected chapter. Before each new story the old one is disposed and
        /// replaced, and it is also disposed on exit and on a course change.
        /// </summary>
        private ReadingService _readingService;
        private IText _text;
        private bool _busy;
        /// <summary>
        /// Every list lookup (GetNextCellView, highlight clearing) uses this field. The
        /// StoryCellViewModels setter also assigns it, so after DisplayStories the field and the
        /// bound property hold the same collection.
        /// </summary>
        private ObservableCollection<StoryCellViewModel> _storyCellViewModels;
        /// <summary>
        /// True only between OnAppearing and OnDisappearing. Once it is false, the next tick ends
        /// the refresh timer.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// Set while Play or Download is setting up a story, so the timer skips reading narration
        /// state for a service that is not ready yet.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// The story currently loaded in _readingService. It is null before the first selection and
        /// after a failed download.
        /// </summary>
        private StoryCellViewModel _selectedCellView;

        public double StatusBarHeight
        {
            get
            {
                return Device.RuntimePlatform == Device.iOS ? 35 : 0;
            }
        }

        public FontSize FontSize
        {
            get
            {
                return FontSize.Instance;
            }
        }

        public Icons Icons { get; private set; }

        public bool Busy
        {
            get
            {
                return _busy;
            }
            set
            {
                _busy = value;
                // Raises the change so any bindings on Busy update.
                OnPropertyChanged("Busy");
            }
        }

        public ObservableCollection<StoryCellViewModel> StoryCellViewModels
        {
            get
            {
                return _storyCellViewModels;
            }
            set
            {
                _storyCellViewModels = value;
                // The setter is how DisplayStories pushes a rebuilt list to the ListView.
                OnPropertyChanged("StoryCellViewModels");
            }
        }

        public PlayListPage()
        {
            InitializeComponent();

            // _text supplies the localized labels used in alerts and in the Cancel option of the
            // action sheet.
            _text = Text.Instance;

            NavigationPage.SetHasNavigationBar(this, false);

            Title = "Playlist";

            StoryCellViewModels = new ObservableCollection<StoryCellViewModel>();

            Icons = new Icons();

            var tapGestureRecognizer = new TapGestureRecognizer();

            // The service is disposed before popping, so narration does not outlive the page.
            tapGestureRecognizer.Tapped += (async (sender, e) =>
            {
                OnExit();

                await Navigation.PopAsync(true);
            });

            BackButton.GestureRecognizers.Add(tapGestureRecognizer);
            // The custom back button appears only on iOS. Other platforms go through
            // OnBackButtonPressed, which also calls OnExit.
            BackButton.IsVisible = Device.RuntimePlatform == Device.iOS;

            // The page is its own binding source, so XAML binds directly to Busy,
            // StoryCellViewModels, Icons, FontSize and StatusBarHeight.
            BindingContext = this;

            //*******************************************
            //Flag
            //*******************************************
            tapGestureRecognizer = new TapGestureRecognizer();

            tapGestureRecognizer.Tapped += TargetLanguageButton_Tapped;

            TargetLanguageButton.GestureRecognizers.Add(tapGestureRecognizer);

            //*******************************************
            //Events
            //*******************************************
            PlaylistListView.ItemSelected += PlayListView_ItemSelected;

            _curriculaService = new CurriculaService();

            var userSettings = _curriculaService.GetUserSettings();

            _taughtIn = userSettings.TaughtIn;

            // Each taught-in language keeps its own last course id, so English and Spanish
            // learners each return to their own course.
            if (_taughtIn == TaughtIn.English)
            {
                _course = Course.GetCourse(userSettings.LastEnglishCourseId);
            }
            else
            {
                _course = Course.GetCourse(userSettings.LastSpanishCourseId);
            }

            // If the stored id gives no course, a Latin course in the user's taught-in language is
            // used. SetFlag and GetChapters both need _course to be set.
            if (_course == null)
            {
                _course = new Course(TargetLanguage.Latin, _taughtIn);
            }

            SetFlag();

            GetChapters();
        }

        private void SetFlag()
        {
            // A language not listed here keeps the image that was already shown.
            switch (_course.TargetLanguage)
            {
                case TargetLanguage.Latin:
                    TargetLanguageImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.RomanFlag.png");
                    break;
                case TargetLanguage.French:
                    TargetLanguageImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.FrenchFlag.png");
                    break;
                case TargetLanguage.Italian:
                    TargetLanguageImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.ItalianFlag.png");
                    break;
                case TargetLanguage.English:
                    TargetLanguageImage.Source = ImageSource.FromResource("BridaVan.Quarivan.Client.Images.USFlag.png");
                    break;
            }
        }

        private async void TargetLanguageButton_Tapped(object sender, EventArgs e)
        {
            string action;

            // The sheet labels depend on the taught-in language, and only the Spanish list offers
            // English. The switch below compares labels literally, so both lists must stay in step
            // with it.
            if (_taughtIn == TaughtIn.English)
            {
                action = await DisplayActionSheet(App.Name, _text.Cancel, null, "Latin", "French");
            }
            else
            {
                action = await DisplayActionSheet(App.Name, _text.Cancel, null, "Latín", "Francés", "Inglés");
            }

            // DisplayActionSheet gives null when the sheet is dismissed, and the Cancel text when
            // Cancel is picked. In both cases the course stays the same.
            if (action == null || action == _text.Cancel)
            {
                return;
            }

            switch (action)
            {
                case "Latin":
                    _course = new Course(TargetLanguage.Latin, _taughtIn);
                    break;
                case "French":
                    _course = new Course(TargetLanguage.French, _taughtIn);
                    break;
                case "Latín":
                    _course = new Course(TargetLanguage.Latin, _taughtIn);
                    break;
                case "Francés":
                    _course = new Course(TargetLanguage.French, _taughtIn);
                    break;
                case "Inglés":
                    _course = new Course(TargetLanguage.English, _taughtIn);
                    break;
            }

            SetFlag();

            // Saves the choice so the next construction of the page reopens this course.
            _curriculaService.SetLastCourse(_course);

            // Stops the old course's narration before the list is reloaded for the new course.
            if (_readingService != null)
            {
                _readingService.Dispose();
            }

            GetChapters();
        }

        private void OnExit()
        {
            if (_readingService != null)
            {
                _readingService.Dispose();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            OnExit();

            return base.OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _isActive = true;

            // Each appearance starts a new timer. The timer keeps running as long as
            // RefreshStory_TimerTick returns true.
            Device.StartTimer(TimeSpan.FromMilliseconds(100), RefreshStory_TimerTick);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _isActive = false;
        }

        /// <summary>
        /// Returning _isActive keeps the timer alive until the page disappears; every early return
        /// passes while the page is still active. For example, if the narration has stopped while
        /// the selected cell still shows playing, OnPause is queued on the main thread so the cell
        /// matches the player.
        /// </summary>
        private bool RefreshStory_TimerTick()
        {
            if (!_isActive)
            {
                return false;
            }

            if (_isLoading)
            {
                return _isActive;
            }

            if (_readingService == null)
            {
                return _isActive;
            }

            var narration = _readingService.GetNarration(_words);

            if (narration == null)
            {
                return _isActive;
            }

            if (_selectedCellView == null)
            {
                return _isActive;
            }

            if (narration.IsPlaying && !_selectedCellView.IsPlaying)
            {
                Device.BeginInvokeOnMainThread(_selectedCellView.OnPlay);
            }
            else if (!narration.IsPlaying && _selectedCellView.IsPlaying)
            {
                Device.BeginInvokeOnMainThread(_selectedCellView.OnPause);
            }

            return _isActive;
        }

        private async void PlayListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Selection events also fire when SelectedItem is reset to null, and that case is
            // ignored here.
            var cellView = e.SelectedItem as StoryCellViewModel;

            if (cellView == null)
            {
                return;
            }

            // Only a newly started story triggers prefetching of the next undownloaded chapter.
            var success = await Play(cellView);

            if (success)
            {
                DownloadNextChapter();
            }
        }

        /// <summary>
        /// Handles three cases. A playing cell is paused. The already selected but paused cell is
        /// resumed. Any other cell gets a fresh ReadingService. The method returns true only when a
        /// new story starts, or when its download succeeds.
        /// </summary>
        private async Task<bool> Play(StoryCellViewModel cellView)
        {
            // Clearing the selection lets the same row be tapped again to toggle pause and resume.
            PlaylistListView.SelectedItem = null;

            if (cellView.IsPlaying)  //Pause
            {
                _readingService.Pause();

                return false;
            }

            if (cellView == _selectedCellView) //Resume
            {
                _readingService.Play();

                return false;
            }

            _selectedCellView = cellView;

            _isLoading = true;

            // Stops every highlighted cell so only the new story shows a playing state.
            foreach (var x in _storyCellViewModels.Where(x => x.IsHighlighted))
            {
                x.OnStop();
            }

            if (_readingService != null)
            {
                _readingService.Dispose();
            }

            // The page passes itself as the service's client.
            _readingService = new ReadingService(_course, cellView.Chapter, this);

            PlaylistListView.SelectedItem = null;

            // Download starts playback itself. On success the story counts as started, so the
            // caller prefetches the next one.
            if (!cellView.IsDownloaded) //download
            {
                cellView.OnWillDownload();

                var success = await Download(cellView);

                if (success)
                {
                    return true;
                }

                return false;
            }

            // A story already downloaded is read through Get, and its illustrations are discarded.
            var (words, _) = _readingService.Get();

            _words = words;

            if (Device.RuntimePlatform != Device.iOS)
            {
                _readingService.Play();
            }
            else
            {
                // On iOS, Play is delayed by 200 ms through a one-shot timer that returns false,
                // then run on the main thread. _isLoading is already cleared before that delayed
                // Play runs.
                Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _readingService.Play();
                    });

                    return false;
                });
            }

            _isLoading = false;

            return true;  //Continue playing
        }

        /// <summary>
        /// Busy covers the network wait. On success the words are stored, playback starts, and the
        /// cell is marked playing and downloaded.
        /// </summary>
        private async Task<bool> Download(StoryCellViewModel cellView)
        {
            try
            {
                _isLoading = true;

                Busy = true;

                (List<Word> words, List<Illustration> illustrations) = await _readingService.Download(true);

                _words = words;

                Busy = false;

                _readingService.Play();

                cellView.OnPlay();

                cellView.OnDownloaded();

                _isLoading = false;

                return true;  //Continue playing
            }
            catch (Exception)
            {
                await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Okay);

                Busy = false;

                _isLoading = false;

                // _selectedCellView is the cell Play assigned just before calling Download.
                _selectedCellView.OnStop();

                // No story is current any more, so a new tap on this one downloads it again.
                _selectedCellView = null;

                return false; //Stop
            }
        }

        /// <summary>
        /// The first load runs off the UI thread. If it finds no chapters, Busy stays true until
        /// DownloadChapters settles.
        /// </summary>
        private void GetChapters()
        {
            Busy = true;

            new Thread(() =>
            {
                var (chapters, downloadRecords) = _curriculaService.GetChapters(_course);

                // The bound list is changed on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Shown even when empty, so a course change never leaves the old course's stories.
                    DisplayStories(chapters, downloadRecords);

                    if (chapters.Any())
                    {
                        Busy = false;
                    }

                    // The network refresh starts only after the first list is shown.
                    DownloadChapters();
                });

            }).Start();
        }

        private async void DownloadChapters()
        {
            try
            {
                // Captures the course so that, after the await, results for a course the user has
                // since switched away from are dropped.
                var course = _course;

                var (chapters, downloadRecords) = await _curriculaService.DownloadChapters(course);

                // An empty result clears Busy even if the course has changed in the meantime.
                if (!chapters.Any())
                {
                    Busy = false;

                    return;
                }

                if (course != _course)
                {
                    return;
                }

                Busy = true;

                DisplayStories(chapters, downloadRecords);

                Busy = false;
            }
            catch (Exception e)
            {
                Busy = false;

                // Alerts are shown on the main thread. A no-internet error alerts only when no
                // stories are on screen, so cached stories stay usable offline quietly.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // No-internet errors are recognised only by a substring of the exception
                    // message.
                    if (e.Message.Contains(App.NoInternetErrorMessage))
                    {
                        if (!StoryCellViewModels.Any())
                        {
                            await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Okay);
                        } 
                    }
                    else
                    {
                        //Track
                        e.TrackError("Course", _course);

                        //UI
                        await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay);
                    }
                });
            }
        }

        /// <summary>
        /// Only chapters with Reading set become stories. The read flag comes from the first
        /// download record with the same ChapterId, and is false when there is none. The finished
        /// list is copied into the property so the change event fires.
        /// </summary>
        private void DisplayStories(List<Chapter> chapters, List<DownloadRecord> downloadRecords)
        {
            _storyCellViewModels = new ObservableCollection<StoryCellViewModel>();

            foreach (var chapter in chapters)
            {
                if (chapter.Reading)
                {
                    var storyRead = false;

                    var downloadRecord = downloadRecords.FirstOrDefault(x => x.ChapterId == chapter.Id);

                    if (downloadRecord != null)
                    {
                        storyRead = downloadRecord.Reading;
                    }

                    var storyCellViewModel = new StoryCellViewModel(chapter, storyRead);

                    _storyCellViewModels.Add(storyCellViewModel);
                }
            }

            StoryCellViewModels = new ObservableCollection<StoryCellViewModel>(_storyCellViewModels);
        }

        public void OnDidDownload(Chapter chapter)
        {

        }

        /// <summary>
        /// Auto-advances to the next downloaded story after the selected one, then prefetches just
        /// as a tap would.
        /// </summary>
        public async void StoryEnded()
        {
            var cellView = GetNextCellView(true);

            if (cellView == null)
            {
                return;
            }

            var success = await Play(cellView);

            if (success)
            {
                DownloadNextChapter();
            }
        }

        /// <summary>
        /// Fetches the next story that is not yet downloaded, using its own ReadingService created
        /// without a client. Errors are swallowed, so that cell stays undownloaded and is
        /// downloaded when tapped.
        /// </summary>
        private async void DownloadNextChapter()
        {
            try
            {
                var nextDownloadedCellView = GetNextCellView(false);

                if (nextDownloadedCellView == null)
                {
                    return;
                }

                var readingService = new ReadingService(_course, nextDownloadedCellView.Chapter);

                await readingService.Download(true);

                nextDownloadedCellView.OnDownloaded();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Example: with A downloaded, B downloaded and selected, C not downloaded and D
        /// downloaded, a search for downloaded stories starts at B, skips B and C, and returns D.
        /// If nothing matches after the selected cell, the search wraps to the first match, which
        /// can be the selected cell itself. It returns null only when no cell has the requested
        /// IsDownloaded value.
        /// </summary>
        private StoryCellViewModel GetNextCellView(bool downloaded)
        {
            StoryCellViewModel cellView = null;

            // A selected story no longer in the list (it was rebuilt) scans from the top.
            for (int i = Math.Max(0, _storyCellViewModels.IndexOf(_selectedCellView)); i < _storyCellViewModels.Count; i++)
            {
                if ((_storyCellViewModels[i].IsDownloaded == downloaded) && (_storyCellViewModels[i] != _selectedCellView))
                {
                    cellView = _storyCellViewModels[i];
                    break;
                }
            }

            // IndexOf gives -1 for a null selection, and Math.Max turns that into 0.
            if (cellView == null)
            {
                cellView = _storyCellViewModels.FirstOrDefault(x => x.IsDownloaded == downloaded);
            }

            return cellView;
        }
    }
}
