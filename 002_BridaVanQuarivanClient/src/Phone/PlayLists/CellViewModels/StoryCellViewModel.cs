/*
 * Holds the display state of one chapter row in a playlist: numbered title, play icon, background
 * colour, opacity and highlight. The constructor sets the idle look from whether the chapter is
 * stored. OnPlay, OnPause, OnStop, OnWillDownload and OnDownloaded then switch the row between
 * playing, paused, idle and downloaded looks. The properties with backing fields raise a change
 * notification on every set, even when the value is unchanged; IsDownloaded and IsPlaying are set
 * without one.
 */
using System;
using BridaVan.Quarivan.Client.Themes;

namespace BridaVan.Quarivan.Client.Phone.PlayLists.CellViewModels
{
    public class StoryCellViewModel : NotifyPropertyChanged
    {
        public Texts.Text Text;
        public FontSize FontSize { get => FontSize.Instance; }
        public Icons Icons { get; private set; }
        
        public BridaVan.Quarivan.Shared.Models.Chapter Chapter { get; }
        
        public bool IsDownloaded { get; private set; }

        public bool IsPlaying { get; private set; }

        private bool _isHighlighted;

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value;
                OnPropertyChanged("IsHighlighted");
            }
        }
        private string _playIcon;

        public string PlayIcon
        {
            get { return _playIcon; }
            set
            {
                _playIcon = value;
                OnPropertyChanged("PlayIcon");
            }
        }

        private string _color;

        public string Color
        {
            get { return _color; }
            set
            {
                _color = value;
                OnPropertyChanged("Color");
            }
        }

        private double _opacity;

        public double Opacity
        {
            get { return _opacity; }
            set
            {
                _opacity = value;
                OnPropertyChanged("Opacity");
            }
        }

        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public StoryCellViewModel(BridaVan.Quarivan.Shared.Models.Chapter chapter, bool isDownloaded)
        {
            IsDownloaded = isDownloaded;
            Chapter = chapter;
            Icons = new Icons();
            SetTitle(chapter);
            Color = "#F3F5F6";
            // A chapter that is not stored is dimmed to 0.75 and offers the download icon. The
            // return skips the full-opacity play defaults below.
            if (!isDownloaded)
            {
                Opacity = 0.75;
                PlayIcon = Icons.DownloadOutlinedCircled;
                return;
            }
            PlayIcon = Icons.PlayOutlinedCircled;
            Opacity = 1.0;
        }

        private void SetTitle(BridaVan.Quarivan.Shared.Models.Chapter chapter)
        {
            // A single-digit index gets a leading zero, so rows read as two digits: index 7 with
            // title "Intro" gives "07 Intro", while 12 gives "12 Intro".
            var title = $"{chapter.Index}";
            if (chapter.Index < 10)
                title = $"0{title}";
            Title = $"{title} {chapter.Title}";
        }

        public void OnPlay()
        {
            IsHighlighted = true;
            IsPlaying = true;
            // Playing and paused rows share the same highlight colour and differ only in icon and
            // IsPlaying.
            PlayIcon = Icons.PauseOutlinedCircled;
            Color = "#FFAB91";
        }

        public void OnPause()
        {
            IsHighlighted = true;
            IsPlaying = false;
            PlayIcon = Icons.PlayOutlinedCircled;
            Color = "#FFAB91";
        }

        /// <summary>
        /// Restores the default colour and icon (download for a story not stored) without touching
        /// opacity or download state.
        /// </summary>
        public void OnStop()
        {
            IsPlaying = false;
            IsHighlighted = false;
            PlayIcon = IsDownloaded ? Icons.PlayOutlinedCircled : Icons.DownloadOutlinedCircled;
            Color = "#F3F5F6";
        }

        public void OnWillDownload()
        {
            // Only the highlight changes here. Icon, colour and opacity stay as they were until
            // OnDownloaded or OnStop.
            IsHighlighted = true;
        }
        
        public void OnDownloaded()
        {
            Opacity = 1.0;
            IsDownloaded = true;
            // The icon is swapped only while it still shows download, so a row that is playing or
            // paused keeps its pause or play icon. Highlight and colour are left untouched.
            if (PlayIcon == Icons.DownloadOutlinedCircled) PlayIcon = Icons.PlayOutlinedCircled;
        }
    }
}
