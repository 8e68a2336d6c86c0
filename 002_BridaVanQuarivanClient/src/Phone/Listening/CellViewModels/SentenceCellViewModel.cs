using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Listening.Enums;
using BridaVan.Quarivan.Listening.Models;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Phone.Listening.CellViewModels
{
    /// <summary>
    /// One card of the listening list: the speaker's picture and name, and an icon for the
    /// sentence's latest result.
    /// </summary>
    public class SentenceCellViewModel : NotifyPropertyChanged
    {
        private string _icon;
        private string _iconColor;

        public FontSize FontSize => FontSize.Instance;
        public Icons Icons { get; }
        public Sentence Sentence { get; }
        public string Name { get; }
        public ImageSource ImageSource { get; }

        public string Icon
        {
            get => _icon;
            set { _icon = value; OnPropertyChanged(); }
        }

        public string IconColor
        {
            get => _iconColor;
            set { _iconColor = value; OnPropertyChanged(); }
        }

        public SentenceCellViewModel(Sentence sentence)
        {
            Icons = new Icons();
            Sentence = sentence;
            Name = sentence.Speaker;
            // The picture is the image shipped in Images/ under the speaker's name, e.g. julia.png.
            ImageSource = ImageSource.FromResource($"BridaVan.Quarivan.Client.Images.{sentence.Speaker?.ToLower()}.png");
            Update();
        }

        /// <summary>
        /// Reads the icon again from Sentence.Status: an empty circle while not done, a green check
        /// once passed, a red cross once failed.
        /// </summary>
        public void Update()
        {
            switch (Sentence.Status)
            {
                case TranslationStatus.Passed:
                    Icon = Icons.CheckCircled;
                    IconColor = "#22B573";
                    break;
                case TranslationStatus.Failed:
                    Icon = Icons.XCircled;
                    IconColor = "#C1272D";
                    break;
                default:
                    Icon = Icons.Circle;
                    IconColor = "#80DEEA";
                    break;
            }
        }
    }
}
