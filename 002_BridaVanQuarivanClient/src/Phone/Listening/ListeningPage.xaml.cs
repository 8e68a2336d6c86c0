using BridaVan.Quarivan.Client.Shared.Controllers;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Listening;
using BridaVan.Quarivan.Shared.Models;
using FFImageLoading.Forms;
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

        public ListeningPage(Course course, Chapter chapter)
        {
            InitializeComponent();

            _course = course;
            _chapter = chapter;
            _service = new ListeningService(course, chapter);
            Title = chapter.Title;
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
            _service.Pause();
        }

        /// <summary>
        /// Builds the list cell: a rounded card holding the picture, the bound name and a solid
        /// icon in three columns.
        /// </summary>
        private static DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ExtendedViewCell();
                // A transparent selection background keeps the card's own colour visible when a
                // row is tapped.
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
                // A dynamic resource rather than a fixed colour, so the card background follows
                // theme changes at runtime.
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorFour");

                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                // Fixed columns of 65 and 45 frame the star column, so long names shrink only the
                // middle.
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
                // The name colour is likewise a dynamic resource, unlike the icon colour, which
                // comes from the item's IconColor.
                nameLabel.SetDynamicResource(Label.TextColorProperty, "ColorTwo");
                Grid.SetColumn(nameLabel, 1);
                // Font sizes bind through the item's context, so both labels stay empty-sized if
                // FontSize.TwentyEight is missing there.
                nameLabel.SetBinding(Label.FontSizeProperty, "FontSize.TwentyEight");
                grid.Children.Add(nameLabel);

                var icon = new FontAwesome();
                icon.SetBinding(Label.TextProperty, "Icon");
                Grid.SetColumn(icon, 2);
                // The solid family must match the glyphs bound to Icon.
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
