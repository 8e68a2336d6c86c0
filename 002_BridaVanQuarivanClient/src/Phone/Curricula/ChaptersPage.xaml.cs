/*
 * Shows a course's chapters as a list of cells and lets the user open, download or delete each
 * chapter's material. The constructor wires the back and share taps, binds the page to itself and
 * creates the CurriculaService that every later call uses. On the first appearance a background
 * thread calls GetChapters, which fills the list on the main thread, bounces the sample card's
 * buttons and then calls DownloadChapters, whose result replaces the list. Chapter buttons start a
 * background download and push the page for that skill, while the download button downloads or
 * deletes. The Busy, _isAnimatingButtons and _isDownloading flags are shared across these
 * handlers.
 */
using System;
using System.Linq;
using System.Threading;
using BridaVan.Quarivan.Client.Phone.Curricula.CellViewModels;
using BridaVan.Quarivan.Client.Phone.Curricula.Controls;
using BridaVan.Quarivan.Client.Phone.Reading;
using BridaVan.Quarivan.Client.Phone.FlashCards.Decks;
using BridaVan.Quarivan.Client.Phone.Speaking.Lessons;
using BridaVan.Quarivan.Client.Phone.Listening;
using BridaVan.Quarivan.Client.Shared.Controllers;
using BridaVan.Quarivan.Shared.Extensions;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Curricula;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Models;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Phone.Curricula
{
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ChaptersPage : ContentPage
{
#region Native
/// <summary>
/// Top inset for bindings: 35 on iOS and 0 on every other platform.
/// </summary>
public double StatusBarHeight => Device.RuntimePlatform == Device.iOS ? 35 : 0;
#endregion
#region Themes
public FontSize FontSize => FontSize.Instance;

/// <summary>
/// Each read returns a new Icons instance, while FontSize returns the shared one.
/// </summary>
public Icons Icons => new Icons();
#endregion

private readonly IText _text;
private readonly Course _course;
private readonly CurriculaService _service;
/// <summary>
/// Backing list that the loaders fill. GetChapters later rebinds a copy of it, and DownloadChapters
/// replaces it with a new instance.
/// </summary>
private ObservableCollection<ChapterCellViewModel> _chapterCellViewModels;
public ObservableCollection<ChapterCellViewModel> ChapterCellViewModels
{
get => _chapterCellViewModels;
set
{
_chapterCellViewModels = value;
OnPropertyChanged(nameof(ChapterCellViewModels));
}
}

/// <summary>
/// Holds the cell for the chapter whose Index is 1. It starts as an empty view model so bindings
/// have a value before any chapter loads.
/// </summary>
public ChapterCellViewModel FirstCellView
{
get => _firstCellView;
set
{
_firstCellView = value;
OnPropertyChanged(nameof(FirstCellView));
}
}

private ChapterCellViewModel _firstCellView = new ChapterCellViewModel();
private bool _busy;
/// <summary>
/// Set on the first appearance so chapters load only once per page instance, not again when a
/// pushed page is popped.
/// </summary>
private bool _didAppear;
/// <summary>
/// Shared by AnimateFirstIcons and CardBackground_Tapped, so only one bounce sequence runs at a
/// time.
/// </summary>
private bool _isAnimatingButtons;
/// <summary>
/// Set on a download thread. While it is true, later chapter-button taps start no new download but
/// still navigate.
/// </summary>
private bool _isDownloading;
public bool Busy
{
get => _busy;
set
{
_busy = value;
OnPropertyChanged(nameof(Busy));
}
}

public ChaptersPage(Course course)
{
InitializeComponent();

Title = course.Title;
_text = Text.Instance;
_course = course;
NavigationPage.SetHasNavigationBar(this, false);

var grBackButton = new TapGestureRecognizer();
// The navigation bar is hidden, so this button is the back control. It is shown only on iOS.
grBackButton.Tapped += (sender, e) => Navigation.PopAsync(true);
BackButton.GestureRecognizers.Add(grBackButton);
BackButton.IsVisible = Device.RuntimePlatform == Device.iOS;

var grShareButton = new TapGestureRecognizer();
grShareButton.Tapped += ShareButton_Tapped;
ShareButton.GestureRecognizers.Add(grShareButton);

// Must exist before GetChapters runs, because GetChapters adds to the backing field instead of
// assigning it.
ChapterCellViewModels = new ObservableCollection<ChapterCellViewModel>();
BindingContext = this;

// Clears the selection right away so a tapped row does not stay selected.
ChaptersListView.ItemSelected += (sender, args) => ChaptersListView.SelectedItem = null;

_service = new CurriculaService(_course);
_service.SetLastCourse(course);
}

protected override void OnAppearing()
{
base.OnAppearing();
App.SwitchToLightStatusBar();
if (_didAppear) return;
_didAppear = true;
Busy = true;
// The service call runs off the UI thread. GetChapters then moves its results back to the main
// thread itself.
new Thread(GetChapters).Start();
}

protected override void OnDisappearing()
{
Busy = false;
base.OnDisappearing();
}

private void GetChapters()
{
var viewModels = _service.GetChapters(_course);
// The bound list is filled on the main thread.
Device.BeginInvokeOnMainThread(() =>
{
// Clears the spinner early when there is content. It is cleared again after the loop in every
// case.
if (viewModels.Chapters.Any()) Busy = false;
foreach (var chapter in viewModels.Chapters)
{
var downloadRecord = viewModels.DownloadRecords.FirstOrDefault(x => x.ChapterId == chapter.Id);
var chapterCellViewModel = new ChapterCellViewModel(chapter, downloadRecord);

_chapterCellViewModels.Add(chapterCellViewModel);
if (chapter.Index == 1) FirstCellView = chapterCellViewModel;
}
if (viewModels.Chapters.Any()) Device.BeginInvokeOnMainThread(AnimateFirstIcons);
Busy = false;
// Assigning a new collection raises the property change, so the list rebinds once with all rows
// instead of per added item.
ChapterCellViewModels =
new ObservableCollection<ChapterCellViewModel>(_chapterCellViewModels);
// Runs on the main thread after the first list is shown. Its result, if not empty, replaces these
// rows.
DownloadChapters();
});
}

/// <summary>
/// Bounces the reading, listening, speaking and writing buttons one after another, each up by 15
/// units and back. Reading takes 250 ms per leg and the others 200 ms, so the whole run is 250×2 +
/// 200×6 = 1700 ms, and CardToAnimate is visible only during it.
/// </summary>
private async void AnimateFirstIcons()
{
if (_isAnimatingButtons) return;
_isAnimatingButtons = true;
CardToAnimate.IsVisible = true;
var gridButtonHolder = CardToAnimate.FindByName<Grid>("GridButtonHolder");
var readingButton = gridButtonHolder.FindByName<ChapterButton>("ReadingButton");
var speakingButton = gridButtonHolder.FindByName<ChapterButton>("SpeakingButton");
var listeningButton = gridButtonHolder.FindByName<ChapterButton>("ListeningButton");
var writingButton = gridButtonHolder.FindByName<ChapterButton>("WritingButton");

await readingButton.TranslateTo(0, -15, 250, Easing.SpringOut);
await readingButton.TranslateTo(0, 0, 250, Easing.SpringOut);
await listeningButton.TranslateTo(0, -15, 200, Easing.SpringOut);
await listeningButton.TranslateTo(0, 0, 200, Easing.SpringOut);
await speakingButton.TranslateTo(0, -15, 200, Easing.SpringOut);
await speakingButton.TranslateTo(0, 0, 200, Easing.SpringOut);
await writingButton.TranslateTo(0, -15, 200, Easing.SpringOut);
await writingButton.TranslateTo(0, 0, 200, Easing.SpringOut);
CardToAnimate.IsVisible = false;
_isAnimatingButtons = false;
}

private async void DownloadChapters()
{
try
{
var viewModels = await _service.DownloadChapters(_course);
// An empty result leaves the rows built by GetChapters in place.
if (!viewModels.Chapters.Any())
{
Busy = false;
return;
}

Busy = false;
// The rows are rebuilt from the downloaded chapters and records, and the earlier instances are
// dropped.
_chapterCellViewModels = new ObservableCollection<ChapterCellViewModel>();
foreach (var chapter in viewModels.Chapters)
{
var downloadRecord = viewModels.DownloadRecords.FirstOrDefault(x => x.ChapterId == chapter.Id);
var chapterCellViewModel = new ChapterCellViewModel(chapter, downloadRecord);

_chapterCellViewModels.Add(chapterCellViewModel);
if (chapter.Index == 1) FirstCellView = chapterCellViewModel;
}
Device.BeginInvokeOnMainThread(AnimateFirstIcons);
ChapterCellViewModels = _chapterCellViewModels;
Busy = false;
}
catch (Exception ex)
{
            Device.BeginInvokeOnMainThread(async () =>
{
// For a no-internet failure, an alert appears only when no rows are shown, and the error is not
// tracked.
if (ex.Message.Contains(App.NoInternetErrorMessage))
{
  if (!_chapterCellViewModels.Any())
      await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Okay);

  return;
}

// Any other failure alerts only over an empty list but is always tracked with the course.
if (!_chapterCellViewModels.Any())
  await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay);
ex.TrackError("Course", _course);
});
}
}

/// <summary>
/// Runs the same bounce as AnimateFirstIcons on the tapped card, whose sender is the Grid that
/// holds GridButtonHolder. The card is not hidden afterwards.
/// </summary>
private async void CardBackground_Tapped(object sender, EventArgs e)
{
if (_isAnimatingButtons) return;
_isAnimatingButtons = true;
var holderView = (Grid) sender;
var gridButtonHolder = holderView.FindByName<Grid>("GridButtonHolder");
var readingButton = gridButtonHolder.FindByName<ChapterButton>("ReadingButton");
var speakingButton = gridButtonHolder.FindByName<ChapterButton>("SpeakingButton");
var listeningButton = gridButtonHolder.FindByName<ChapterButton>("ListeningButton");
var writingButton = gridButtonHolder.FindByName<ChapterButton>("WritingButton");

await readingButton.TranslateTo(0, -15, 250, Easing.SpringOut);
await readingButton.TranslateTo(0, 0, 250, Easing.SpringOut);
await listeningButton.TranslateTo(0, -15, 200, Easing.SpringOut);
await listeningButton.TranslateTo(0, 0, 200, Easing.SpringOut);
await speakingButton.TranslateTo(0, -15, 200, Easing.SpringOut);
await speakingButton.TranslateTo(0, 0, 200, Easing.SpringOut);
await writingButton.TranslateTo(0, -15, 200, Easing.SpringOut);
await writingButton.TranslateTo(0, 0, 200, Easing.SpringOut);
_isAnimatingButtons = false;
}

private async void ChapterButton_Tapped(object sender, EventArgs e)
{
var chapterButton = (ChapterButton) sender;
if (chapterButton == null) return;
// The download runs on its own thread, and the navigation below proceeds without waiting for it.
if (_isDownloading == false)
{
new Thread(async () =>
{
try
{
var chapter = chapterButton.Chapter;
_isDownloading = true;
var isReading = chapterButton.ChapterItem == ChapterItem.Reading;
var downloadRecord = await _service
.Download(chapter, isReading);
// The matching cell in the backing list is updated from the background thread, if it is found.
_chapterCellViewModels.FirstOrDefault(x => x.Chapter.Id == chapter.Id)?.Update(downloadRecord);
_isDownloading = false;
}
catch
{
// A failed download only resets the flag. Nothing is shown or tracked.
_isDownloading = false;
}
}
).Start();
}

// Speaking opens the lessons page. Without speaking it falls back to flash-card decks, and without
// those it shows a coming-soon alert.
if (chapterButton.ChapterItem == ChapterItem.Speaking)
{
if (chapterButton.Chapter.Speaking)
{
var speakingChapter = _service.GetSpeakingChapter(chapterButton.Chapter);
await Navigation.PushAsync(
new LessonsPage(
_course, speakingChapter, chapterButton.Chapter.Title), true);
}
else if (chapterButton.Chapter.FlashCards)
await Navigation.PushAsync(
new DecksPage(_course, chapterButton.Chapter), true);
else
await DisplayAlert(App.Name, _text.ComingSoon, _text.Okay);
}

if (chapterButton.ChapterItem == ChapterItem.Reading)
{
if (chapterButton.Chapter.Reading)
await Navigation.PushAsync(new ReadingPage(_course,
chapterButton.Chapter), true);
else await DisplayAlert(App.Name, _text.ComingSoon, _text.Okay);
}

if (chapterButton.ChapterItem == ChapterItem.Listening)
{
if (chapterButton.Chapter.Listening)
await Navigation.PushAsync(new ListeningPage(_course,
chapterButton.Chapter), true);
else await DisplayAlert(App.Name, _text.ComingSoon, _text.Okay);
}

// Writing always shows the coming-soon alert.
if (chapterButton.ChapterItem == ChapterItem.Writing) await DisplayAlert(App.Name, _text.ComingSoon, _text.Okay);
}

private async void ShareButton_Tapped(object sender, EventArgs e)
{
try
{
var shareLink = string.Empty;
// English courses get the English link, and every other TaughtIn value gets the Spanish link.
if (_course.TaughtIn == TaughtIn.English)
    shareLink = App.EnglishShareLink;
else shareLink = App.SpanishShareLink;

// The "~" in the share title is replaced by the course title.
await Share.RequestAsync(new ShareTextRequest
{
  Uri = shareLink,
  Title = _text.ShareLinkTitle.Replace("~", _course.Title.ToString())
});
}
catch (Exception ex)
{
// Share failures are reported to App Center without alerting the user.
Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
}
}

private async void DownloadChapter_Tapped(object sender, EventArgs e)
{
var downloadButton = sender as DownloadButton;
if (downloadButton == null) return;
Chapter chapter = downloadButton.Chapter;
// Looks up the cell in the bound collection, not the backing field.
var chapterCellViewModel = ChapterCellViewModels
.FirstOrDefault(x => x.Chapter.Id == chapter.Id);
if (chapterCellViewModel == null) return;
// For a downloaded chapter the tap means delete. The user confirms, the service deletes
// synchronously, and the cell is told to reset.
if (chapterCellViewModel.IsDownloaded)
{
//Delete
if (!await DisplayAlert(App.Name, _text.AreYouSureYouWantToDelete.Replace("~", chapter.Title), _text.Yes,
_text.Cancel)) return;
Busy = true;
_service.Delete(chapter);
Busy = false;
chapterCellViewModel.OnDeletedChapter();
return;
}

Busy = true;
// The download runs on a new thread, and Busy is cleared after it whether it succeeded or failed.
new Thread((async() =>
{
try
{
var result = await _service.Download(chapter, false);
_chapterCellViewModels
.FirstOrDefault(x => x.Chapter.Id == chapter.Id)?.Update(result);
}
catch (Exception ex)
{
Device.BeginInvokeOnMainThread(async () =>
{
// Unlike DownloadChapters, both error kinds always alert the user here, and only the unexpected
// kind is tracked with the chapter.
if (ex.Message.Contains(App.NoInternetErrorMessage))
{
  await DisplayAlert(App.Name, _text.NoInternetConnection, _text.Okay);
  return;
}

await DisplayAlert(App.Name, _text.UnexpectedError, _text.Okay);
ex.TrackError("Chapter", chapter);
});
}
Busy = false;
})).Start();
}
}
}
