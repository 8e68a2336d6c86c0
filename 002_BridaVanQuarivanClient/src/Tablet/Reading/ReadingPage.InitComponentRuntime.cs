using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BridaVan.Quarivan.Client.Tablet.Reading.CellViewModels;
using BridaVan.Quarivan.Client.Shared.Controllers;
using BridaVan.Quarivan.Client.Shared.Views.Reading;
using BridaVan.Quarivan.Reading;
using BridaVan.Quarivan.Reading.Device;
using BridaVan.Quarivan.Reading.Models;


namespace BridaVan.Quarivan.Client.Tablet.Reading
{
	/// <summary>
	/// Reading view is the story view & reading service for the tablet
	/// </summary>
	public partial class ReadingPage : ContentPage, IReadingServiceClient, IDeviceStoryPlayerClient
	{
        /// <summary>
        /// Loads the page's markup and binds each named element in it to a field of the same name,
        /// so code can reach the elements directly after construction.
        /// </summary>
        void __InitComponentRuntime () {
            // Must run before any lookup below, because until the markup is loaded the page holds
            // none of the named elements and every lookup would come back empty.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(global::BridaVan.Quarivan.Client.Tablet.Reading.ReadingPage));
            // Each string must match a name declared in the markup exactly. A rename on only one
            // side compiles fine but leaves the field null, and that only shows when the field is
            // first used.
            Header = this.FindByName<global::Xamarin.Forms.Grid>("Header");
            QuarivanImage = this.FindByName<global::Xamarin.Forms.Image>("QuarivanImage");
            NativeLanguageButton = this.FindByName<global::Xamarin.Forms.Grid>("NativeLanguageButton");
            NativeLanguageLabel = this.FindByName<global::Xamarin.Forms.Label>("NativeLanguageLabel");
            NativeLanguageImage = this.FindByName<global::Xamarin.Forms.Image>("NativeLanguageImage");
            ReadingSection = this.FindByName<global::Xamarin.Forms.Grid>("ReadingSection");
            WordsScrollView = this.FindByName<global::Xamarin.Forms.ScrollView>("WordsScrollView");
            ParagraphWordsContent = this.FindByName<global::Xamarin.Forms.StackLayout>("ParagraphWordsContent");
            SidePicturesContent = this.FindByName<global::Xamarin.Forms.Grid>("SidePicturesContent");
            NavigationSection = this.FindByName<global::Xamarin.Forms.Grid>("NavigationSection");
            NavigationSectionBackground = this.FindByName<global::Xamarin.Forms.Grid>("NavigationSectionBackground");
            NavigationContainer = this.FindByName<global::Xamarin.Forms.Grid>("NavigationContainer");
            NavigationTitle = this.FindByName<global::Xamarin.Forms.Label>("NavigationTitle");
            ChapterListView = this.FindByName<global::Xamarin.Forms.ListView>("ChapterListView");
            TargetLanguages = this.FindByName<global::Xamarin.Forms.Grid>("TargetLanguages");
            // Each target language has a button, a flag image and a highlighter. The four groups
            // share one layout, so adding a language means adding all three names to both the
            // markup and this list.
            FrenchFlagButton = this.FindByName<global::Xamarin.Forms.Grid>("FrenchFlagButton");
            FrenchFlagImage = this.FindByName<global::Xamarin.Forms.Image>("FrenchFlagImage");
            FrenchCourseHighlighter = this.FindByName<global::Xamarin.Forms.Grid>("FrenchCourseHighlighter");
            ItalianFlagButton = this.FindByName<global::Xamarin.Forms.Grid>("ItalianFlagButton");
            ItalianFlagImage = this.FindByName<global::Xamarin.Forms.Image>("ItalianFlagImage");
            ItalianCourseHighlighter = this.FindByName<global::Xamarin.Forms.Grid>("ItalianCourseHighlighter");
            RomanFlagButton = this.FindByName<global::Xamarin.Forms.Grid>("RomanFlagButton");
            RomanFlagImage = this.FindByName<global::Xamarin.Forms.Image>("RomanFlagImage");
            LatinCourseHighlighter = this.FindByName<global::Xamarin.Forms.Grid>("LatinCourseHighlighter");
            AmericanFlagButton = this.FindByName<global::Xamarin.Forms.Grid>("AmericanFlagButton");
            AmericanFlagImage = this.FindByName<global::Xamarin.Forms.Image>("AmericanFlagImage");
            EnglishCourseHighlighter = this.FindByName<global::Xamarin.Forms.Grid>("EnglishCourseHighlighter");
            TargetLanguageDivider = this.FindByName<global::Xamarin.Forms.Grid>("TargetLanguageDivider");
            PlayButton = this.FindByName<global::Xamarin.Forms.Grid>("PlayButton");
            // The type argument must match the element's actual type in the markup. This is the
            // project's own FontAwesome control, not a plain Label or Image.
            PlayButtonIcon = this.FindByName<global::BridaVan.Quarivan.Client.Shared.Controllers.FontAwesome>("PlayButtonIcon");
            PauseButton = this.FindByName<global::Xamarin.Forms.Grid>("PauseButton");
            ShowShadowControlsButton = this.FindByName<global::Xamarin.Forms.Grid>("ShowShadowControlsButton");
            ShowShadowControlsButtonIcon = this.FindByName<global::BridaVan.Quarivan.Client.Shared.Controllers.FontAwesome>("ShowShadowControlsButtonIcon");
            SpeedButton = this.FindByName<global::Xamarin.Forms.Grid>("SpeedButton");
            SpeedButtonIcon = this.FindByName<global::BridaVan.Quarivan.Client.Shared.Controllers.FontAwesome>("SpeedButtonIcon");
            FontSizeButton = this.FindByName<global::Xamarin.Forms.Grid>("FontSizeButton");
            FontSizeButtonIcon = this.FindByName<global::BridaVan.Quarivan.Client.Shared.Controllers.FontAwesome>("FontSizeButtonIcon");
            // Each panel below (shadow, speed, font size) has its own dismiss button, divider and
            // slider under separate names. That lets code toggle one panel without touching the
            // others.
            ShadowControls = this.FindByName<global::Xamarin.Forms.Grid>("ShadowControls");
            DismissShadowControlButton = this.FindByName<global::Xamarin.Forms.Grid>("DismissShadowControlButton");
            ShadowControlDivider = this.FindByName<global::Xamarin.Forms.Grid>("ShadowControlDivider");
            ShadowSlider = this.FindByName<global::Xamarin.Forms.Slider>("ShadowSlider");
            ShadowResetControlDivider = this.FindByName<global::Xamarin.Forms.Grid>("ShadowResetControlDivider");
            ShadowResetButton = this.FindByName<global::Xamarin.Forms.Grid>("ShadowResetButton");
            SpeedControls = this.FindByName<global::Xamarin.Forms.Grid>("SpeedControls");
            DismissSpeedControlButton = this.FindByName<global::Xamarin.Forms.Grid>("DismissSpeedControlButton");
            SpeedControlDivider = this.FindByName<global::Xamarin.Forms.Grid>("SpeedControlDivider");
            SpeedSlider = this.FindByName<global::Xamarin.Forms.Slider>("SpeedSlider");
            StartShadowButton = this.FindByName<global::Xamarin.Forms.Grid>("StartShadowButton");
            FontSizeControls = this.FindByName<global::Xamarin.Forms.Grid>("FontSizeControls");
            DismissFontSizeControlButton = this.FindByName<global::Xamarin.Forms.Grid>("DismissFontSizeControlButton");
            FontSizeControlDivider = this.FindByName<global::Xamarin.Forms.Grid>("FontSizeControlDivider");
            FontSizeSlider = this.FindByName<global::Xamarin.Forms.Slider>("FontSizeSlider");
            // Declared apart from the panels so it can be shown while loading no matter which
            // panel is open.
            LoadingProgressBar = this.FindByName<global::Xamarin.Forms.ProgressBar>("LoadingProgressBar");
            // The illustration form keeps one file, width and height entry per platform (tablet,
            // Windows, Mac), each with its own update button. The six entries per row must stay
            // paired with the right button.
            IllustrationUpdateView = this.FindByName<global::Xamarin.Forms.Grid>("IllustrationUpdateView");
            IllustrationFileTextBox = this.FindByName<global::Xamarin.Forms.Entry>("IllustrationFileTextBox");
            IllustrationIndexTextBox = this.FindByName<global::Xamarin.Forms.Entry>("IllustrationIndexTextBox");
            IllustrationTabletTextBox = this.FindByName<global::Xamarin.Forms.Entry>("IllustrationTabletTextBox");
            IllustrationTabletWidthTextBox = this.FindByName<global::Xamarin.Forms.Entry>("IllustrationTabletWidthTextBox");
            IllustrationTabletHeightTextBox = this.FindByName<global::Xamarin.Forms.Entry>("IllustrationTabletHeightTextBox");
            UpdateTabletButton = this.FindByName<global::Xamarin.Forms.Button>("UpdateTabletButton");
            IllustrationWindowsTextBox = this.FindByName<global::Xamarin.Forms.Entry>("IllustrationWindowsTextBox");
            IllustrationWindowsWidthTextBox = this.FindByName<global::Xamarin.Forms.Entry>("IllustrationWindowsWidthTextBox");
            IllustrationWindowsHeightTextBox = this.FindByName<global::Xamarin.Forms.Entry>("IllustrationWindowsHeightTextBox");
            UpdateWindowsButton = this.FindByName<global::Xamarin.Forms.Button>("UpdateWindowsButton");
            IllustrationMacTextBox = this.FindByName<global::Xamarin.Forms.Entry>("IllustrationMacTextBox");
            IllustrationMacWidthTextBox = this.FindByName<global::Xamarin.Forms.Entry>("IllustrationMacWidthTextBox");
            IllustrationMacHeightTextBox = this.FindByName<global::Xamarin.Forms.Entry>("IllustrationMacHeightTextBox");
            UpdateMacButton = this.FindByName<global::Xamarin.Forms.Button>("UpdateMacButton");
            CloseIllustrationButton = this.FindByName<global::Xamarin.Forms.Button>("CloseIllustrationButton");
            // The word editing form is looked up both as an outer view and as an inner form grid,
            // so the two can be shown or laid out separately.
            ReadingUpdateView = this.FindByName<global::Xamarin.Forms.Grid>("ReadingUpdateView");
            ReadingUpdateForm = this.FindByName<global::Xamarin.Forms.Grid>("ReadingUpdateForm");
            WordTargetTextBox = this.FindByName<global::Xamarin.Forms.Entry>("WordTargetTextBox");
            WordNativeTextBox = this.FindByName<global::Xamarin.Forms.Entry>("WordNativeTextBox");
            StartsAtTextBox = this.FindByName<global::Xamarin.Forms.Entry>("StartsAtTextBox");
            EndsAtTextBox = this.FindByName<global::Xamarin.Forms.Entry>("EndsAtTextBox");
            IndexTextBox = this.FindByName<global::Xamarin.Forms.Entry>("IndexTextBox");
            UpdateWordButton = this.FindByName<global::Xamarin.Forms.Button>("UpdateWordButton");
            SentenceLabel = this.FindByName<global::Xamarin.Forms.Label>("SentenceLabel");
            SentenceButton = this.FindByName<global::Xamarin.Forms.Button>("SentenceButton");
            CloseFormButton = this.FindByName<global::Xamarin.Forms.Button>("CloseFormButton");
            // The review prompt and the share prompt each have a yes button and a not-now button
            // with separate labels. Their text can change without replacing the buttons.
            ReviewGrid = this.FindByName<global::Xamarin.Forms.Grid>("ReviewGrid");
            ReviewLabel = this.FindByName<global::Xamarin.Forms.Label>("ReviewLabel");
            YesReviewButton = this.FindByName<global::Xamarin.Forms.Grid>("YesReviewButton");
            YesReviewButtonLabel = this.FindByName<global::Xamarin.Forms.Label>("YesReviewButtonLabel");
            NotNowReviewButton = this.FindByName<global::Xamarin.Forms.Grid>("NotNowReviewButton");
            NotNowReviewButtonLabel = this.FindByName<global::Xamarin.Forms.Label>("NotNowReviewButtonLabel");
            ShareGrid = this.FindByName<global::Xamarin.Forms.Grid>("ShareGrid");
            ShareLabel = this.FindByName<global::Xamarin.Forms.Label>("ShareLabel");
            YesShareButton = this.FindByName<global::Xamarin.Forms.Grid>("YesShareButton");
            YesShareButtonLabel = this.FindByName<global::Xamarin.Forms.Label>("YesShareButtonLabel");
            NotNowShareButton = this.FindByName<global::Xamarin.Forms.Grid>("NotNowShareButton");
            NotNowShareButtonLabel = this.FindByName<global::Xamarin.Forms.Label>("NotNowShareButtonLabel");
        }
    }
}
