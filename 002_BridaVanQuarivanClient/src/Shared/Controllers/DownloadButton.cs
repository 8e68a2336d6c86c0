/*
 * A Grid holding one download glyph from the icon font, with bindable Chapter and IconColor
 * properties. The constructor builds the FontAwesome label and adds it as the grid's only child.
 * On UWP the whole control is also made invisible and fully transparent. IconColor values arrive
 * as hex strings, are converted to a Color, and are applied to the label. The two layout setters
 * also write to the label. Because all of these go through Icon, the label must exist before they
 * run, and the constructor creates it first.
 */
using BridaVan.Quarivan.Client.Phone.Curricula.Controls;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Shared.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Shared.Controllers
{
    public class DownloadButton : Grid
    {
        public static readonly BindableProperty ChapterProperty = BindableProperty.Create(
            "Chapter",
            typeof(Chapter),
            typeof(ChapterButton),
            null,
            BindingMode.OneWay,
            null,
            OnChapterChanged);

        private static void OnChapterChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (DownloadButton) bindable;
            var chapter = (Chapter) newValue;
        }

        public FontAwesome Icon { get; set; }

        public Chapter Chapter
        {
            get => (Chapter) GetValue(ChapterProperty);
            set => SetValue(ChapterProperty, value);
        }

        /// <summary>
        /// With no value set, the getter returns the empty-string default.
        /// </summary>
        public string IconColor
        {
            get => GetValue(IconColorProperty).ToString();
            set => SetValue(IconColorProperty, value);
        }

        /// <summary>
        /// This property is write-only and positions the glyph inside the grid, not the grid
        /// itself.
        /// </summary>
        public LayoutOptions IconHorizontalLayout
        {
            set => Icon.HorizontalOptions = value;
        }

        public LayoutOptions IconVerticalLayout
        {
            set => Icon.VerticalOptions = value;
        }

        public static readonly BindableProperty IconColorProperty = BindableProperty.Create(
            "IconColor",
            typeof(string),
            typeof(ChapterButton),
            string.Empty,
            BindingMode.OneWay,
            null,
            OnIconColorChanged);

        private static void OnIconColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (DownloadButton) bindable;
            var color = (string) newValue;

            // Converts hex text such as "#FF8800" to a Color on the glyph label.
            view.Icon.TextColor = Color.FromHex(color);
        }

        public DownloadButton()
        {
            if (DeviceInfo.Platform == DevicePlatform.UWP)
            {
                IsVisible = false;
                Opacity = 0;
            }
                
            Icon = new FontAwesome
            {
                Text = new Icons().Download,
                FontSize = FontSize.Instance.Eighteen
            };

            Children.Add(Icon);
        }
    }
}
