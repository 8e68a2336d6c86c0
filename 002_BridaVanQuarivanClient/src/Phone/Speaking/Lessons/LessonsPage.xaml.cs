/*
 * Shows a course chapter's lessons and tests as one list, loading both in parallel the first time
 * the page appears and opening a lecture or test page when a row is chosen. Each lesson row is
 * followed by the test with the same index. On Android, opening a lesson first checks microphone
 * permission and shows an overlay whose accept and deny buttons either go on to the lesson or
 * cancel. _isNavigating stays set from a selection until navigation ends or the overlay is
 * dismissed, so further taps are ignored until then.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BridaVan.Quarivan.Client.Phone.Speaking.Lecture;
using BridaVan.Quarivan.Client.Phone.Speaking.Lessons.CellViewModels;
using BridaVan.Quarivan.Client.Phone.Speaking.Lessons.Enums;
using BridaVan.Quarivan.Client.Phone.Speaking.Lessons.ViewModels;
using BridaVan.Quarivan.Client.Phone.Speaking.Tests;
using BridaVan.Quarivan.Client.Shared.Controllers;
using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Lessons;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using BridaVan.Quarivan.Speaking.Tests;
using BridaVan.Quarivan.Speaking.Tests.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Phone.Speaking.Lessons
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class LessonsPage
  {
    private readonly Course _course;
    private readonly SpeakingChapter _speakingChapter;
    private readonly IText _text;
    private readonly LessonsService _lessonsService;
    private readonly TestsService _testsService;
    /// <summary>
    /// Backs Busy, which raises a change notification so bound loading indicators update.
    /// </summary>
    private bool _busy;
    private ObservableCollection<LessonCellViewModel> _lessonsCellViewModels;
    /// <summary>
    /// Set on first appearance so returning from a lecture or test page does not reload and
    /// duplicate the rows.
    /// </summary>
    private bool _onDidAppear;
    /// <summary>
    /// Remembers the tapped lesson cell so the permission overlay's accept handler can open it
    /// later.
    /// </summary>
    private LessonCellViewModel _selectedCellViewModel;
    private bool _isNavigating;

    /// <summary>
    /// Extra top space only on iOS, where the page draws under the status bar; other platforms get
    /// 0.
    /// </summary>
    public double StatusBarHeight => Device.RuntimePlatform == Device.iOS ? 35 : 0;
    public FontSize FontSize => FontSize.Instance;
    public Icons Icons { get; set; }
    public bool Busy
    {
      get => _busy;
      set
      {
        _busy = value;
        OnPropertyChanged(nameof(Busy));
      }
    }
    public ObservableCollection<LessonCellViewModel> LessonCellViewModels
    {
      get => _lessonsCellViewModels;
      set
      {
        _lessonsCellViewModels = value;
        OnPropertyChanged(nameof(LessonCellViewModels));
      }
    }


    public LessonsPage(Course course, SpeakingChapter chapter, string title)
    {
      InitializeComponent();

      // For example, course title "Spanish" and title "Chapter 3" give "Spanish Chapter 3".
      Title = course.Title + " " + title;
      _course = course;
      _speakingChapter = chapter;

      _lessonsService = new LessonsService(course, chapter);
      _testsService = new TestsService(_course, chapter);
      
      Icons = new Icons();
      _text = Text.Instance;

      var tapGestureRecognizer = new TapGestureRecognizer();
      tapGestureRecognizer.Tapped += async (sender, e) => 
      {
        await Navigation.PopAsync();
      };
      BackButton.GestureRecognizers.Add(tapGestureRecognizer);
      
      // The navigation bar is hidden below, so iOS needs this custom back button.
      BackButton.IsVisible = Device.RuntimePlatform == Device.iOS;

      NavigationPage.SetHasNavigationBar(this, false);
      LessonCellViewModels = new ObservableCollection<LessonCellViewModel>();
      BindingContext = this;

      tapGestureRecognizer = new TapGestureRecognizer();
      tapGestureRecognizer.Tapped += AcceptPermissionsButton_Tapped;
      AcceptPermissionsButton.GestureRecognizers.Add(tapGestureRecognizer);
      tapGestureRecognizer = new TapGestureRecognizer();
      tapGestureRecognizer.Tapped += DenyPermissionsButton_Tapped;
      DenyPermissionsButton.GestureRecognizers.Add(tapGestureRecognizer);
      LessonsListView.ItemSelected += LessonsListViewOnItemSelected;
    }

    protected override async void OnAppearing()
    {
      base.OnAppearing();
      App.SwitchToLightStatusBar();

      // OnAppearing also runs after popping back from a pushed page; only the first call loads
      // data.
      if (_onDidAppear)
      {
        return;
      }
      _onDidAppear = true;

      Busy = true;

      var lessons = new List<Lesson>();
      var tests = new List<Test>();

      // Shared by both tasks; if both fail, the one that writes last is kept.
      Exception taskException = null;

      var lessonsTask = Task.Run(async () => 
      {
        try {
          lessons = await _lessonsService.GetLessons();
        } catch (Exception ex) {
          taskException = ex;
        }
      });
      var testsTask = Task.Run(async () =>
      {
        try {
          tests = await  _testsService.GetTests();
        } catch (Exception ex) {
          taskException = ex;
        }
      });

      // Awaits both loads; neither task lets its exception escape, so this await completes even
      // when a load fails.
      await Task.WhenAll(lessonsTask, testsTask);

      Busy = false;

      if (taskException != null)
      {
        Device.BeginInvokeOnMainThread(async () =>
        {
          Busy = false;
          // A missing connection gets its own message; any other error is tracked together with
          // the chapter before the generic alert, and the page is popped either way.
          if (taskException.Message.Contains(App.NoInternetErrorMessage)) {
            await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Close); 
          } else {
            taskException.TrackError("Chapter", _speakingChapter);
            await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay); 
          }
          await Navigation.PopAsync();
        });
      }

      // Runs even after a failure, with an empty list for whichever load failed.
      Display(lessons, tests);
    }

    private void Display (List<Lesson> lessons, List<Test> tests)
    {
      bool first = true;

      // Lessons are sorted by Index. For lessons with indexes 2 and 1 and one test with index 1,
      // the rows come out as lesson 1 (flagged first), test 1, lesson 2.
      foreach (var lesson in lessons.OrderBy(x => x.Index))
      {
        var lessonCellViewModel = new LessonCellViewModel(new LessonItem(lesson), first);
        first = false;
        _lessonsCellViewModels.Add(lessonCellViewModel);

        // Only the first test with a matching index is shown; a lesson without a matching test
        // gets no test row.
        var test = tests.FirstOrDefault(x => x.Index == lesson.Index);

        if (test != null) {
          lessonCellViewModel = new LessonCellViewModel(new LessonItem(test), false);
          _lessonsCellViewModels.Add(lessonCellViewModel);
        }
      }
      _lessonsCellViewModels = new ObservableCollection<LessonCellViewModel>(_lessonsCellViewModels);
    }

    private async void LessonsListViewOnItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      // Clearing SelectedItem below raises this event again with null, and this check ignores that
      // second call.
      if (!(e.SelectedItem is LessonCellViewModel cellViewModel)) return;

      if (_isNavigating) return;
      _isNavigating = true;

      _selectedCellViewModel = cellViewModel;
      // Clears the highlight so the same row can be tapped again later.
      LessonsListView.SelectedItem = null;
      
      if (cellViewModel.LessonItem.Type == LessonItemType.Lesson) 
      {
        if (Device.RuntimePlatform == Device.Android)
        {
          var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();
          if (status != PermissionStatus.Granted)
          {
            Busy = false;
            PermissionsLabel.Text = _text.MicrophonePermission;
            AcceptPermissionsButtonLabel.Text = _text.Accept;
            DenyPermissionsButtonLabel.Text = _text.Deny;
            PermissionsGrid.IsVisible = true;
            await PermissionsGrid.FadeTo(1);
            return;
          }
        }
        
        Busy = true;
        // Lesson rows hold a Lesson and test rows a Test, as chosen by the item type.
        var lesson = cellViewModel.LessonItem.Item as Lesson;
        await NavigateToLesson(lesson, cellViewModel);
      }
      else
      {
        Busy = true;
        var test = cellViewModel.LessonItem.Item as Test;        
        await Navigation.PushAsync(new Tests.TestPage(_course, _speakingChapter, test, Title));
      }
      Busy = false;
      _isNavigating = false;
    }

    private async void DenyPermissionsButton_Tapped(object sender, EventArgs e)
    {
      await PermissionsGrid.FadeTo(0, 250);
      PermissionsGrid.IsVisible = false;
      _isNavigating = false;
    }

    private async void AcceptPermissionsButton_Tapped(object sender, EventArgs e)
    {
      // Requests permission only if it is not already granted, so users who already allowed it see
      // no system prompt.
      var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();
      if (status != PermissionStatus.Granted)
      {
        status = await Permissions.RequestAsync<Permissions.Microphone>();
      }
      await PermissionsGrid.FadeTo(0, 250);
      PermissionsGrid.IsVisible = false;

      var lesson = _selectedCellViewModel.LessonItem.Item as Lesson;
      
      // Goes on to the lesson when the status is Granted or Unknown; any other status closes the
      // overlay without navigating.
      if (status != PermissionStatus.Granted && status != PermissionStatus.Unknown)
      {
        _isNavigating = false;
        return;
      }
      await NavigateToLesson(lesson, _selectedCellViewModel);
      _isNavigating = false;
    }

    private async Task NavigateToLesson(Lesson lesson, LessonCellViewModel cellViewModel)
    {
      // Moves the bookmark so that only the most recently opened lesson is flagged.
      var previousSelection = _lessonsCellViewModels.FirstOrDefault(x => x.IsBookmarked);
      if (previousSelection != null) previousSelection.IsBookmarked = false;
      cellViewModel.IsBookmarked = true;

      // Tells the lessons service that the lesson was opened before the lecture page is pushed.
      _lessonsService.OnOpened(lesson);
      await Navigation.PushAsync(new LecturePage(_course, _speakingChapter, lesson));
    }
  }
}
