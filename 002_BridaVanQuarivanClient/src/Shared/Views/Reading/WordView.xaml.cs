/*
 * Shows a word as two labels, the target text and the native text, plus a highlighter that is
 * visible only while IsHighlighted is true. The constructor loads the XAML, fills the labels,
 * scales the fonts and clears the highlight. A tap runs a command that passes this view to the
 * caller's command. Height is recomputed from the target label each time a size is allocated.
 */
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.Reading.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Shared.Views.Reading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WordView : ContentView
    {
        private bool _isHighlighted;

        public Word Word { get; }

        public Command SingleTapCommand { get; }

        public WordView(Word word, double fontSize, Command singleTapCommand)
        {
            this.InitializeComponent();

            Word = word;

            SingleTapCommand = new Command(() =>
            {
                // The caller's command gets this view as its parameter. If that command is null,
                // taps do nothing.
                singleTapCommand?.Execute(this);
            });

            BindingContext = this;

            TargetLabel.Text = word.Target;
            NativeLabel.Text = word.Native;

            this.SetFont(fontSize);

            // Goes through the setter so the Highlighter starts hidden.
            IsHighlighted = false;
        }

        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                _isHighlighted = value;
                Highlighter.IsVisible = value;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A negative height means no real layout has happened yet.
            if (height < 0)
                return;

            SetHeight();
        }

        public void SetFont(double fontSize)
        {
            // The argument is a scale factor. For example, 0.18 gives 18 for the target label and
            // 13.5 for the native one.
            fontSize = 100 * fontSize;

            TargetLabel.FontSize = fontSize;
            NativeLabel.FontSize = fontSize * .75;

            Padding = new Thickness(3, 0);
        }

        private void SetHeight()
        {
            // For example, a target label 20 high gives a requested height of 46.
            var height = TargetLabel.Height * 2.3;
            HeightRequest = height;
        }
    }
}
