/*
 * Turns one LessonItem into the bindable state of a list cell: a two-digit localized title, plus
 * an icon with its circle and icon colors. The constructor picks one of four looks from
 * LessonItem.Icon. Each look sets Icon, CircleColor and IconColor together, so a later look fully
 * replaces an earlier one. Bookmark state is not stored separately but read back from the current
 * icon. Every property setter raises a change notification even when the value is unchanged.
 */
using BridaVan.Quarivan.Client.Phone.Speaking.Lessons.Enums;
using BridaVan.Quarivan.Client.Phone.Speaking.Lessons.ViewModels;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;

namespace BridaVan.Quarivan.Client.Phone.Speaking.Lessons.CellViewModels
{
    public class LessonCellViewModel : NotifyPropertyChanged
    {
        private bool _isFirstRow;

        public FontSize FontSize => FontSize.Instance;

        public Icons Icons { get; }

        public LessonItem LessonItem { get; internal set; }

        /// <summary>
        /// True exactly when the current icon is the bookmark icon. Setting false switches to the
        /// opened-book look whatever the item looked like before, so a closed lesson that is
        /// bookmarked and then unbookmarked shows as opened.
        /// </summary>
        public bool IsBookmarked
        {
            get => _icon == Icons.Bookmark;
            set => SetBookmarked(value);
        }

        public bool IsFirstRow
        {
            get
            {
                return _isFirstRow;
            }
            set
            {
                _isFirstRow = value;

                OnPropertyChanged("IsFirstRow");
            }
        }

        private string _circleColor;

        public string CircleColor
        {
            get => _circleColor;
            set
            {
                _circleColor = value;

                OnPropertyChanged("CircleColor");
            }
        }

        private string _icon;

        public string Icon
        {
            get => _icon;
            set
            {
                _icon = value;

                OnPropertyChanged("Icon");
            }
        }

        private string _iconColor;

        public string IconColor
        {
            get => _iconColor;
            set
            {
                _iconColor = value;

                OnPropertyChanged("IconColor");
            }
        }

        private string _title;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;

                OnPropertyChanged("Title");
            }
        }

        public LessonCellViewModel(LessonItem lessonItem, bool isFirstRow)
        {
            LessonItem = lessonItem;

            // Must be created before any look is applied, since every Set method reads its icon
            // strings from it.
            Icons = new Icons();

            IsFirstRow = isFirstRow;

            Title = lessonItem.Index.ToString();

            // Pads single digits to two characters: index 7 gives "07" and then a title such as
            // "Lesson 07", while index 12 stays "12".
            if (lessonItem.Index < 10)
            {
                Title = "0" + Title;
            }

            if (lessonItem.Type == LessonItemType.Lesson)
            {
                Title = Text.Instance.Lesson + " " + Title;
            }
            else
            {
                Title = Text.Instance.Test + " " + Title;
            }

            // Only the first matching branch runs, because each one returns before the next check.
            if (lessonItem.Icon == LessonItemIcon.Bookmarked)
            {
                IsBookmarked = true;

                return;
            }

            if (lessonItem.Icon == LessonItemIcon.Opened)
            {
                SetOpenedBook();

                return;
            }

            if (lessonItem.Icon == LessonItemIcon.Closed)
            {
                SetClosedBook();

                return;
            }

            // Reached for any icon other than Bookmarked, Opened or Closed, which for items built
            // by LessonItem means Flask, the icon every test gets.
            SetTest();
        }

        private void SetBookmarked(bool isBookmarked)
        {
            if (isBookmarked)
            {
                SetBookmark();
            }

            else
            {
                SetOpenedBook();
            }
        }

        private void SetBookmark()
        {
            Icon = Icons.Bookmark;

            CircleColor = "#F3F5F6";

            IconColor = "#C1272D";
        }

        private void SetOpenedBook()
        {
            Icon = Icons.Book;

            CircleColor = "#F3F5F6";

            IconColor = "#F3F5F6";
        }

        private void SetClosedBook()
        {
            Icon = Icons.BookClosed;

            CircleColor = "#80DEEA";

            IconColor = "#80DEEA";
        }

        private void SetTest()
        {
            Icon = Icons.Brain;

            CircleColor = "#FFAB91";

            IconColor = "#FFAB91";
        }
    }
}
