/*
 * Draws one skill of a chapter as a faint colored circle with an icon on it and a caption below,
 * all greyed when that skill is locked. SetChapter rebuilds the look whenever either the bindable
 * Chapter or the plain ChapterItem property changes. It does nothing until a chapter is present,
 * so the two can be assigned in either order. Once a chapter is set, a ChapterItem outside the
 * four skills throws.
 */
using System;
using BridaVan.Quarivan.Client.Shared.Controllers;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Shared.Enums;
using BridaVan.Quarivan.Shared.Models;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Phone.Curricula.Controls
{
    public class ChapterButton : Grid
    {
        private readonly Icons _icons = new Icons();

        /// <summary>
        /// Bindable so Chapter can come from a binding. The change callback copies the new value
        /// into _chapter, which SetChapter reads.
        /// </summary>
        public static readonly BindableProperty ChapterProperty = BindableProperty.Create(
            nameof(Chapter), typeof(Chapter),typeof(ChapterButton),
            propertyChanged: OnChapterChanged);

        private readonly FontAwesome _circle;
        private readonly FontAwesome _icon;
        private readonly Label _title;
        private Chapter _chapter;
        private ChapterItem _chapterItem;

        public ChapterButton()
        {
            // Centered inner grid. The circle and icon both stay in row 0, so the icon is layered
            // on the circle because it is added later. The caption goes in row 1.
            Grid content = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto},
                },
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            FontSize fontSize = Themes.FontSize.Instance;

            // At 15% opacity and size 42, this forms a pale disk behind the size-22 icon, and both
            // get the same color.
            _circle = new FontAwesome
            {
                Family = FontAwesomeFamily.Solid,
                Opacity = .15,
                FontSize = fontSize.FourtyTwo,
                Text = _icons.Circle,
                HorizontalOptions = LayoutOptions.Center
            };
            content.Children.Add(_circle);

            _icon = new FontAwesome
            {
                Family = FontAwesomeFamily.Solid,
                FontSize = fontSize.TwentyTwo,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            content.Children.Add(_icon);

            _title = new Label
            {
                FontSize = fontSize.Fourteen,
                HorizontalOptions = LayoutOptions.Center
            };

            Grid.SetRow(_title, 1);
            content.Children.Add(_title);

            Children.Add(content);
        }

        public Chapter Chapter
        {
            get => (Chapter) GetValue(ChapterProperty);
            set => SetValue(ChapterProperty, value);
        }

        private static void OnChapterChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var chapterButton = (ChapterButton) bindable;
            var chapter = (Chapter) newValue;
            // A null new chapter makes SetChapter return at once, so the old look stays on screen.
            chapterButton._chapter = chapter;
            chapterButton.SetChapter();
        }

        public ChapterItem ChapterItem
        {
            get => _chapterItem;
            set
            {
                _chapterItem = value;
                SetChapter();
            }
        }

        private void SetChapter()
        {
            // Returning early here is what lets ChapterItem be set before any chapter exists
            // without throwing.
            if (_chapter == null)
                return;

            string hex;
            bool isUnlocked;
            switch (_chapterItem)
            {
                case ChapterItem.Speaking:
                    _title.Text = Text.Instance.Speaking;
                    hex = "#C1272D";
                    _icon.Text = _icons.Lips;
                    // Speaking counts as unlocked when either the flash-card flag or the speaking
                    // flag is set.
                    isUnlocked = _chapter.FlashCards || _chapter.Speaking;
                    break;
                case ChapterItem.Reading:
                    _title.Text = Text.Instance.Reading;
                    hex = "#662D91";
                    _icon.Text = _icons.BookReader;
                    isUnlocked = _chapter.Reading;
                    break;
                case ChapterItem.Listening:
                    _title.Text = Text.Instance.Listening;
                    hex = "#2F7BA3";
                    _icon.Text = _icons.Ear;
                    isUnlocked = _chapter.Listening;
                    break;
                case ChapterItem.Writing:
                    _title.Text = Text.Instance.Writing;
                    hex = "#009245";
                    _icon.Text = _icons.Pencil;
                    isUnlocked = _chapter.Writing;
                    break;
                default:
                    // Reached for any ChapterItem value other than the four skills, including
                    // while a chapter is set.
                    throw new Exception("Unknown chapter type");
            }

            // Unlocked: the circle and icon take the skill's color, and the caption uses a fixed
            // dark color for every skill. Locked: all three use the same grey.
            var color = hex;
            if (!isUnlocked)
                color = "#AAAAAA";

            _circle.TextColor = Color.FromHex(color);
            _icon.TextColor = Color.FromHex(color);

            color = "#1A3248";
            if (!isUnlocked)
                color = "#AAAAAA";

            _title.TextColor = Color.FromHex(color);
        }
    }
}
