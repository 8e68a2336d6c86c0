using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Lessons;
using BridaVan.Quarivan.Speaking.Lessons.Device;
using BridaVan.Quarivan.Speaking.Lessons.Models;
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

        public LecturePage(Course course, SpeakingChapter chapter, Lesson lesson)
        {
            InitializeComponent();

            _course = course;
            _chapter = chapter;
            _lesson = lesson;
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
            BackButton.IsVisible = Device.RuntimePlatform == Device.iOS;
        }

        protected override bool OnBackButtonPressed()
        {
            OnExit();
            return base.OnBackButtonPressed();
        }

        private void OnExit()
        {
            _service.OnEnd();
        }

        #region IDeviceLecturePlayerClient

        public void LectureEnded()
        {
        }

        public void MediaItemFailed()
        {
            Device.BeginInvokeOnMainThread(() => DisplayAlert(App.Name, _text.MediaFailed, _text.Okay));
        }

        #endregion
    }
}
