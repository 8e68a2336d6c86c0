/*
 * Builds the tablet reading page's visual tree from its XAML markup at runtime, then binds each
 * named element in that markup to a member of the page so the rest of the partial class can reach
 * the controls directly. The single method must run before any code touches these members, because
 * each one stays unset until its lookup below assigns it. Every lookup uses a string that has to
 * match an x:Name in the markup exactly. The requested type also has to fit the element that
 * carries that name.
 */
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
        /// Takes no input and returns nothing. Its whole effect is on the page's own state: the
        /// content set by loading the markup, and the members filled in afterwards.
        /// </summary>
        void __InitComponentRuntime () {
            // Parses the markup tied to the ReadingPage type and applies it to this instance,
            // which also registers every x:Name in the page's name scope. All the FindByName calls
            // below depend on that registration, so this line has to come first.
            Extensions.LoadFromXaml (this, typeof(ReadingPage));
            // Each lookup searches the page's name scope for the given name and casts the result
            // to the requested type. A name missing from the markup leaves the member null, so the
            // failure shows up later, where code uses that member, rather than here.
            Header = this.FindByName<Grid>("Header");
            QuarivanImage = this.FindByName<Image>("QuarivanImage");
            NativeLanguageButton = this.FindByName<Grid>("NativeLanguageButton");
            NativeLanguageLabel = this.FindByName<Label>("NativeLanguageLabel");
            NativeLanguageImage = this.FindByName<Image>("NativeLanguageImage");
            ReadingSection = this.FindByName<Grid>("ReadingSection");
            WordsScrollView = this.FindByName<ScrollView>("WordsScrollView");
            // The paragraph words container is fetched as a StackLayout and the side pictures
            // container as a Grid, so the markup must declare those exact element types under
            // these names.
            ParagraphWordsContent = this.FindByName<StackLayout>("ParagraphWordsContent");
            SidePicturesContent = this.FindByName<Grid>("SidePicturesContent");
            NavigationSection = this.FindByName<Grid>("NavigationSection");
            NavigationSectionBackground = this.FindByName<Grid>("NavigationSectionBackground");
            NavigationContainer = this.FindByName<Grid>("NavigationContainer");
            NavigationTitle = this.FindByName<Label>("NavigationTitle");
            ChapterListView = this.FindByName<ListView>("ChapterListView");
            TargetLanguages = this.FindByName<Grid>("TargetLanguages");
            // The four flag entries each follow the same pattern: a button grid, a flag image and
            // a highlighter grid. Adding another course language means adding three matching named
            // elements to the markup and three lookups here.
            FrenchFlagButton = this.FindByName<Grid>("FrenchFlagButton");
            FrenchFlagImage = this.FindByName<Image>("FrenchFlagImage");
            FrenchCourseHighlighter = this.FindByName<Grid>("FrenchCourseHighlighter");
            ItalianFlagButton = this.FindByName<Grid>("ItalianFlagButton");
            ItalianFlagImage = this.FindByName<Image>("ItalianFlagImage");
            ItalianCourseHighlighter = this.FindByName<Grid>("ItalianCourseHighlighter");
            RomanFlagButton = this.FindByName<Grid>("RomanFlagButton");
            RomanFlagImage = this.FindByName<Image>("RomanFlagImage");
            LatinCourseHighlighter = this.FindByName<Grid>("LatinCourseHighlighter");
            AmericanFlagButton = this.FindByName<Grid>("AmericanFlagButton");
            AmericanFlagImage = this.FindByName<Image>("AmericanFlagImage");
            EnglishCourseHighlighter = this.FindByName<Grid>("EnglishCourseHighlighter");
            TargetLanguageDivider = this.FindByName<Grid>("TargetLanguageDivider");
            PlayButton = this.FindByName<Grid>("PlayButton");
            // These icons are requested as FontAwesome, which is the type the markup must declare
            // for these names. Asking for an unrelated type here would make the cast fail when the
            // page loads.
            PlayButtonIcon = this.FindByName<FontAwesome>("PlayButtonIcon");
            PauseButton = this.FindByName<Grid>("PauseButton");
            ShowShadowControlsButton = this.FindByName<Grid>("ShowShadowControlsButton");
            ShowShadowControlsButtonIcon = this.FindByName<FontAwesome>("ShowShadowControlsButtonIcon");
            SpeedButton = this.FindByName<Grid>("SpeedButton");
            SpeedButtonIcon = this.FindByName<FontAwesome>("SpeedButtonIcon");
            FontSizeButton = this.FindByName<Grid>("FontSizeButton");
            FontSizeButtonIcon = this.FindByName<FontAwesome>("FontSizeButtonIcon");
            // The shadow, speed and font size panels are each looked up as a whole grid,
            // separately from the dismiss button, divider and slider inside them. The panel and
            // its parts can therefore be addressed through different members.
            ShadowControls = this.FindByName<Grid>("ShadowControls");
            DismissShadowControlButton = this.FindByName<Grid>("DismissShadowControlButton");
            ShadowControlDivider = this.FindByName<Grid>("ShadowControlDivider");
            ShadowSlider = this.FindByName<Slider>("ShadowSlider");
            ShadowResetControlDivider = this.FindByName<Grid>("ShadowResetControlDivider");
            ShadowResetButton = this.FindByName<Grid>("ShadowResetButton");
            SpeedControls = this.FindByName<Grid>("SpeedControls");
            DismissSpeedControlButton = this.FindByName<Grid>("DismissSpeedControlButton");
            SpeedControlDivider = this.FindByName<Grid>("SpeedControlDivider");
            SpeedSlider = this.FindByName<Slider>("SpeedSlider");
            StartShadowButton = this.FindByName<Grid>("StartShadowButton");
            FontSizeControls = this.FindByName<Grid>("FontSizeControls");
            DismissFontSizeControlButton = this.FindByName<Grid>("DismissFontSizeControlButton");
            FontSizeControlDivider = this.FindByName<Grid>("FontSizeControlDivider");
            FontSizeSlider = this.FindByName<Slider>("FontSizeSlider");
            LoadingProgressBar = this.FindByName<ProgressBar>("LoadingProgressBar");
            // The illustration form has one file field and one index field, then a name, width and
            // height field plus an update button for each of three platforms. All of these are
            // Entry and Button controls.
            IllustrationUpdateView = this.FindByName<Grid>("IllustrationUpdateView");
            IllustrationFileTextBox = this.FindByName<Entry>("IllustrationFileTextBox");
            IllustrationIndexTextBox = this.FindByName<Entry>("IllustrationIndexTextBox");
            IllustrationTabletTextBox = this.FindByName<Entry>("IllustrationTabletTextBox");
            IllustrationTabletWidthTextBox = this.FindByName<Entry>("IllustrationTabletWidthTextBox");
            IllustrationTabletHeightTextBox = this.FindByName<Entry>("IllustrationTabletHeightTextBox");
            UpdateTabletButton = this.FindByName<Button>("UpdateTabletButton");
            IllustrationWindowsTextBox = this.FindByName<Entry>("IllustrationWindowsTextBox");
            IllustrationWindowsWidthTextBox = this.FindByName<Entry>("IllustrationWindowsWidthTextBox");
            IllustrationWindowsHeightTextBox = this.FindByName<Entry>("IllustrationWindowsHeightTextBox");
            UpdateWindowsButton = this.FindByName<Button>("UpdateWindowsButton");
            IllustrationMacTextBox = this.FindByName<Entry>("IllustrationMacTextBox");
            IllustrationMacWidthTextBox = this.FindByName<Entry>("IllustrationMacWidthTextBox");
            IllustrationMacHeightTextBox = this.FindByName<Entry>("IllustrationMacHeightTextBox");
            UpdateMacButton = this.FindByName<Button>("UpdateMacButton");
            CloseIllustrationButton = this.FindByName<Button>("CloseIllustrationButton");
            // The word editing form is looked up apart from its outer grid, so each can be
            // addressed on its own.
            ReadingUpdateView = this.FindByName<Grid>("ReadingUpdateView");
            ReadingUpdateForm = this.FindByName<Grid>("ReadingUpdateForm");
            WordTargetTextBox = this.FindByName<Entry>("WordTargetTextBox");
            WordNativeTextBox = this.FindByName<Entry>("WordNativeTextBox");
            StartsAtTextBox = this.FindByName<Entry>("StartsAtTextBox");
            EndsAtTextBox = this.FindByName<Entry>("EndsAtTextBox");
            IndexTextBox = this.FindByName<Entry>("IndexTextBox");
            UpdateWordButton = this.FindByName<Button>("UpdateWordButton");
            SentenceLabel = this.FindByName<Label>("SentenceLabel");
            SentenceButton = this.FindByName<Button>("SentenceButton");
            CloseFormButton = this.FindByName<Button>("CloseFormButton");
            // The review and share prompts share one layout: a label, plus yes and not-now buttons
            // built as grids that each wrap their own label. The text of each label is reachable
            // separately from the grid around it.
            ReviewGrid = this.FindByName<Grid>("ReviewGrid");
            ReviewLabel = this.FindByName<Label>("ReviewLabel");
            YesReviewButton = this.FindByName<Grid>("YesReviewButton");
            YesReviewButtonLabel = this.FindByName<Label>("YesReviewButtonLabel");
            NotNowReviewButton = this.FindByName<Grid>("NotNowReviewButton");
            NotNowReviewButtonLabel = this.FindByName<Label>("NotNowReviewButtonLabel");
            ShareGrid = this.FindByName<Grid>("ShareGrid");
            ShareLabel = this.FindByName<Label>("ShareLabel");
            YesShareButton = this.FindByName<Grid>("YesShareButton");
            YesShareButtonLabel = this.FindByName<Label>("YesShareButtonLabel");
            NotNowShareButton = this.FindByName<Grid>("NotNowShareButton");
            // This is the final lookup. An element added to the markup is reachable through a
            // member only once a matching line is added to this method.
            NotNowShareButtonLabel = this.FindByName<Label>("NotNowShareButtonLabel");
        }
    }
}
