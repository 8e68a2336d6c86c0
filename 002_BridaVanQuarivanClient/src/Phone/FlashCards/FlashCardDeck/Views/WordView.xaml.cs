/*
 * Shows one flashcard word in a XAML-defined frame, sizing the padding from the native text's
 * length and binding the view to itself so markup can read Word, FontSize and Icons.
 */
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.FlashCards.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Phone.FlashCards.FlashCardDeck.Views {

    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class WordView: ContentView {

        public Word Word { get; private set; }
        public FontSize FontSize => FontSize.Instance;
        public Icons Icons { get; private set; }

        public WordView (Word word) {
            InitializeComponent ();

            this.Padding = new Thickness (6);
            // Native text of three characters or fewer, such as "cat", gets horizontal frame
            // padding 6; longer text gets 3.
            if (word.Native.Length <= 3) {
                this.MainFrame.Padding = new Thickness (6, 2);
            } else {
                this.MainFrame.Padding = new Thickness (3, 2);
            }

            this.Icons = new Icons ();
            this.Word = word;

            this.NativeLabel.Text = word.Native;
            // Set last, after Word and Icons are assigned, since these properties raise no change
            // notification.
            this.BindingContext = this;
        }
    }
}
