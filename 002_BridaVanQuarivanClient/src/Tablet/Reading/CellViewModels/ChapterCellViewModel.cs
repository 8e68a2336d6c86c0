/*
 * Holds the display state of one chapter row: a numbered title, a selection flag and a download
 * flag, each raising change notifications so bound views refresh. Setting IsSelected also
 * recomputes BackgroundColor, so selection alone drives the row's highlight. The constructor fills
 * all of this from a Chapter and an optional download record.
 */
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Shared.Models;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Tablet.Reading.CellViewModels
{
    public class ChapterCellViewModel : NotifyPropertyChanged
    {
        private bool _isDownloaded;
        private bool _isSelected;
        private string _backgroundColor;

        public FontSize FontSize => FontSize.Instance;
        public Icons Icons { get; }
        public Chapter Chapter { get; }
        public string Title { get; set; }

        public bool IsDownloaded
        {
            get { return _isDownloaded; }
            set
            {
                _isDownloaded = value;
                OnPropertyChanged(nameof(IsDownloaded));
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));

                // Keeps BackgroundColor in step with selection on every assignment, even when the
                // value is unchanged.
                UpdateBackgroundColor();
            }
        }

        private void UpdateBackgroundColor()
        {
            // An unselected row gets a transparent hex string; a selected one gets a fixed
            // highlight colour.
            if (_isSelected == false)
            {
                BackgroundColor = Color.Transparent.ToHex();
            }
            else
            {
                BackgroundColor = "#80DEEA";
            }
        }

        public string BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        public ChapterCellViewModel(Chapter chapter, DownloadRecord downloadRecord, bool isSelected) 
        {

            Chapter = chapter;

            // Pads one-digit indices so titles line up: index 7 gives "07 ", index 12 gives "12 ".
            if (chapter.Index < 10)
            {
                Title = $"0{chapter.Index} ";
            }
            else
            {
                Title = $"{chapter.Index} ";
            }

            // A chapter not open for reading shows the localized coming-soon text in parentheses
            // instead of its title.
            if (chapter.Reading == false)
            {
                Title += "(" + Text.Instance.ComingSoon + ")";
            }
            else
            {
                Title += chapter.Title;
            }

            // Assigned through the property so the background colour is also set during
            // construction.
            this.IsSelected = isSelected;

            // Without a download record, IsDownloaded keeps its default of false.
            if (downloadRecord != null)
            {
                this.IsDownloaded = downloadRecord.Reading;
            }
            Icons = new Icons();
        }
    }
}
