using BridaVan.Quarivan.Client.Shared.Controllers;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Phone.Listening
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListeningPage : ContentPage
    {
        public ListeningPage()
        {
            InitializeComponent();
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
