/*
 * Holds what one chapter row shows: the title with its index padded to two digits, the four skill
 * values as strings, and whether the chapter is downloaded, which picks the download icon color.
 * The two-argument constructor computes all of these once. Update re-checks the download state
 * against a new record. Only DownloadIconColor raises a change notification, so a later change to
 * any other property does not reach a binding. OnDeletedChapter passes a null record to Update.
 */
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Shared.Models;

namespace BridaVan.Quarivan.Client.Phone.Curricula.CellViewModels
{
    public class ChapterCellViewModel : NotifyPropertyChanged
    {
        private string _downloadColor;

        public FontSize FontSize => FontSize.Instance;
        public Icons Icons { get; }

        public string DownloadIconColor
        {
            get => _downloadColor;
            set
            {
                _downloadColor = value;
                OnPropertyChanged(nameof(DownloadIconColor));
            }
        }

        public Chapter Chapter { get; set; }
        public string Reading { get; set; }
        public string Listening { get; set; }
        public string Speaking { get; set; }
        public string Writing { get; set; }
        public string Title { get; set; }
        public bool IsDownloaded { get; private set; }

        public ChapterCellViewModel()
        {
            DownloadIconColor = "#999999";
        }

        public ChapterCellViewModel(Chapter chapter, DownloadRecord downloadRecord)
        {
            Icons = new Icons();
            Chapter = chapter;

            // Pads indexes below 10 so titles line up: index 7 with title "Intro" gives "07
            // Intro", while index 12 gives "12 Intro".
            if (chapter.Index < 10)
                Title = $"0{chapter.Index} {chapter.Title}";
            else
                Title = $"{chapter.Index} {chapter.Title}";

            Reading = chapter.Reading.ToString();
            Listening = chapter.Listening.ToString();
            Speaking = chapter.Speaking.ToString();
            Writing = chapter.Writing.ToString();
            IsDownloaded = chapter.IsDownloaded(downloadRecord);

            if (IsDownloaded)
                DownloadIconColor = "#1A3248";
            else
                DownloadIconColor = "#999999";
        }

        public void Update(DownloadRecord downloadRecord)
        {
            // Download state is set here and in the constructor, but only the color change
            // notifies bindings, so the view follows it through DownloadIconColor.
            IsDownloaded = Chapter.IsDownloaded(downloadRecord);

            if (IsDownloaded)
                DownloadIconColor = "#1A3248";
            else
                DownloadIconColor = "#999999";
        }

        public void OnDeletedChapter()
        {
            Update(null);
        }
    }
}
