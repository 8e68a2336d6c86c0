/*
 * Builds the speaking test page's view tree in code. A root grid stacks the recording layout,
 * hidden success and failure overlays and a loading frame shown while "Busy" is true, with later
 * children drawing on top. Texts and font sizes come from bindings and colors from dynamic
 * resources. The elements that other code changes are kept in fields before Content is set.
 */
using BridaVan.Quarivan.Client.Shared.Controllers;
using BridaVan.Quarivan.Shared.Device;
using BridaVan.Quarivan.Speaking.Tests.Device;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace BridaVan.Quarivan.Client.Phone.Speaking.Tests
{
	public partial class TestPage : ContentPage, ISpeechRecognitionParent, IDevicePlayerClient
	{
		/// <summary>
		/// SuccessView and FailedView start with IsVisible false and Opacity 0, so showing either
		/// one needs both values changed.
		/// </summary>
		private Grid RootView, MediaPlayerView, Header, BackButton, TeacherGrid, RecordButton, RecordStopButton, SuccessView, FailedView;
		private Image TeacherImage;
		private CachedImage PronunciatorImage, RecordButtonBackgroundImage, WrongCircleImage, CorrectCircleImage, RecordButtonImage,
			RecordButtonHightlightImage, RecordStopButtonImage, GreedDotImage, RedDotImage, DarkBlueDotImage;
		private FontAwesome RecordButtonIcon, RecordButtonIconSlash;
		private Label TotalCorrectLabel, CorrectLabel, TotalWrongLabel, WrongLabel, TotalTotalLabel, TotalLabel;

		private void InitializeComponent()
		{
			var rootView = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			var mediaPlayerView = new Grid { RowSpacing = 0, ColumnSpacing = 0 };

			var recordAudioView = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			recordAudioView.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorFour");
			recordAudioView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			recordAudioView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			recordAudioView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			recordAudioView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			recordAudioView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			// Header with status bar placeholder, title and back button
			var header = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			header.RowDefinitions.Add(new RowDefinition { Height = new GridLength(54) });

			var statusBarPlaceholder = new Grid();
			statusBarPlaceholder.SetBinding(VisualElement.HeightRequestProperty, "StatusBarHeight");
			header.Children.Add(statusBarPlaceholder);

			var titleLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			titleLabel.SetBinding(Label.TextProperty, "Title");
			Grid.SetRow(titleLabel, 1);
			titleLabel.SetDynamicResource(Label.TextColorProperty, "ColorFive");
			titleLabel.SetBinding(Label.FontSizeProperty, "FontSize.Twelve");
			header.Children.Add(titleLabel);

			var backButton = new Grid
			{
				WidthRequest = 68,
				HeightRequest = 54,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetRow(backButton, 1);
			var backButtonIcon = CreateIcon("Icons.BackArrow", 28);
			backButtonIcon.SetDynamicResource(Label.TextColorProperty, "ColorFive");
			backButton.Children.Add(backButtonIcon);
			header.Children.Add(backButton);
			recordAudioView.Children.Add(header);

			// Teacher picture
			var teacherGrid = new Grid { Padding = new Thickness(30, 0, 30, 0) };
			Grid.SetRow(teacherGrid, 1);
			var teacherImage = new Image { Aspect = Aspect.AspectFit, Opacity = 1 };
			teacherGrid.Children.Add(teacherImage);
			var pronunciatorImage = new CachedImage { Aspect = Aspect.AspectFit, Opacity = 0 };
			teacherGrid.Children.Add(pronunciatorImage);
			recordAudioView.Children.Add(teacherGrid);

			// Divider line
			var dividerGrid = new Grid { Padding = new Thickness(14, 0), HeightRequest = 54 };
			Grid.SetRow(dividerGrid, 2);
			var dividerLine = new Grid
			{
				HeightRequest = 1,
				Margin = new Thickness(14, 0),
				VerticalOptions = LayoutOptions.Center
			};
			dividerLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorTwo");
			dividerGrid.Children.Add(dividerLine);
			recordAudioView.Children.Add(dividerGrid);

			// Record button area
			var recordButtonGrid = new Grid
			{
				ColumnSpacing = 0,
				RowSpacing = 0,
				Margin = new Thickness(122, 0)
			};
			Grid.SetRow(recordButtonGrid, 3);

			var recordButtonBackgroundImage = CreateCenteredImage();
			recordButtonGrid.Children.Add(recordButtonBackgroundImage);
			var wrongCircleImage = CreateCenteredImage();
			recordButtonGrid.Children.Add(wrongCircleImage);
			var correctCircleImage = CreateCenteredImage();
			recordButtonGrid.Children.Add(correctCircleImage);

			var recordButton = new Grid
			{
				AutomationId = "RecordButton",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			var recordButtonImage = CreateCenteredImage();
			recordButtonImage.Margin = new Thickness(5);
			recordButton.Children.Add(recordButtonImage);
			var recordButtonHightlightImage = CreateCenteredImage();
			recordButtonHightlightImage.Margin = new Thickness(5);
			recordButtonHightlightImage.IsVisible = false;
			recordButton.Children.Add(recordButtonHightlightImage);
			var recordButtonIcon = CreateIcon("Icons.Microphone", 72);
			recordButtonIcon.SetDynamicResource(Label.TextColorProperty, "ColorFour");
			recordButtonIcon.IsVisible = false;
			recordButton.Children.Add(recordButtonIcon);
			var recordButtonIconSlash = CreateIcon("Icons.MicrophoneSlash", 68);
			recordButtonIconSlash.TextColor = (Color)Application.Current.Resources["ColorFour"];
			recordButton.Children.Add(recordButtonIconSlash);
			recordButtonGrid.Children.Add(recordButton);

			var recordStopButton = new Grid
			{
				AutomationId = "RecordStopButton",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				IsVisible = false
			};
			var recordStopButtonImage = CreateCenteredImage();
			recordStopButtonImage.Margin = new Thickness(5);
			recordStopButton.Children.Add(recordStopButtonImage);
			var recordStopButtonIcon = CreateIcon("Icons.Microphone", 72);
			recordStopButtonIcon.SetDynamicResource(Label.TextColorProperty, "ColorFour");
			recordStopButton.Children.Add(recordStopButtonIcon);
			recordButtonGrid.Children.Add(recordStopButton);
			recordAudioView.Children.Add(recordButtonGrid);

			// Results bar
			var resultsBar = new Grid { Margin = new Thickness(0, 0, 0, 20) };
			Grid.SetRow(resultsBar, 4);
			resultsBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			resultsBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			resultsBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			resultsBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			resultsBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			resultsBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var greedDotImage = new CachedImage
			{
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				HeightRequest = 16,
				WidthRequest = 16
			};
			resultsBar.Children.Add(greedDotImage);
			var totalCorrectLabel = CreateResultLabel(0, 1, "FontSize.Sixteen", true);
			resultsBar.Children.Add(totalCorrectLabel);
			var correctLabel = CreateResultLabel(0, 2, "FontSize.Twelve", false);
			resultsBar.Children.Add(correctLabel);

			var redDotImage = CreateDotImage(1);
			resultsBar.Children.Add(redDotImage);
			var totalWrongLabel = CreateResultLabel(1, 1, "FontSize.Sixteen", true);
			resultsBar.Children.Add(totalWrongLabel);
			var wrongLabel = CreateResultLabel(1, 2, "FontSize.Twelve", false);
			resultsBar.Children.Add(wrongLabel);

			var darkBlueDotImage = CreateDotImage(2);
			resultsBar.Children.Add(darkBlueDotImage);
			var totalTotalLabel = CreateResultLabel(2, 1, "FontSize.Sixteen", true);
			resultsBar.Children.Add(totalTotalLabel);
			var totalLabel = CreateResultLabel(2, 2, "FontSize.Twelve", false);
			resultsBar.Children.Add(totalLabel);

			recordAudioView.Children.Add(resultsBar);
			mediaPlayerView.Children.Add(recordAudioView);
			rootView.Children.Add(mediaPlayerView);

			// Success overlay
			var successView = new Grid { IsVisible = false, Opacity = 0 };
			var successFadeOverlay = new Grid { Opacity = 0.65 };
			successFadeOverlay.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorFour");
			successView.Children.Add(successFadeOverlay);
			var successStatusBarIcon = CreateIcon("Icons.Circle", 185);
			successStatusBarIcon.TextColor = new Color(0, 0.572549045085907, 0.2705882489681244);
			successView.Children.Add(successStatusBarIcon);
			var successStatusBarCheck = CreateIcon("Icons.Check", 100);
			successStatusBarCheck.SetDynamicResource(Label.TextColorProperty, "ColorFour");
			successView.Children.Add(successStatusBarCheck);
			rootView.Children.Add(successView);

			// Failure overlay
			var failedView = new Grid { IsVisible = false, Opacity = 0 };
			var failedFadeOverlay = new Grid { Opacity = 0.65 };
			failedFadeOverlay.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorFour");
			failedView.Children.Add(failedFadeOverlay);
			var failedStatusBarIcon = CreateIcon("Icons.Circle", 185);
			failedStatusBarIcon.TextColor = new Color(0.7568627595901489, 0.15294118225574493, 0.1764705926179886);
			failedView.Children.Add(failedStatusBarIcon);
			var failedStatusBarClose = CreateIcon("Icons.X", 100);
			failedStatusBarClose.SetDynamicResource(Label.TextColorProperty, "ColorFour");
			failedView.Children.Add(failedStatusBarClose);
			rootView.Children.Add(failedView);

			// Loading indicator
			var loadingView = new Frame
			{
				CornerRadius = 12,
				HasShadow = false,
				WidthRequest = 120,
				HeightRequest = 80,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(31, 27, 31, 0),
				BackgroundColor = Color.Black,
				BorderColor = Color.White,
				Padding = new Thickness(0)
			};
			loadingView.SetBinding(VisualElement.IsVisibleProperty, "Busy");
			var loadingIndicator = new ActivityIndicator
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Color = Color.White
			};
			loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Busy");
			loadingView.Content = loadingIndicator;
			rootView.Children.Add(loadingView);

			this.RootView = rootView;
			this.MediaPlayerView = mediaPlayerView;
			this.Header = header;
			this.BackButton = backButton;
			this.TeacherGrid = teacherGrid;
			this.TeacherImage = teacherImage;
			this.PronunciatorImage = pronunciatorImage;
			this.RecordButtonBackgroundImage = recordButtonBackgroundImage;
			this.WrongCircleImage = wrongCircleImage;
			this.CorrectCircleImage = correctCircleImage;
			this.RecordButton = recordButton;
			this.RecordButtonImage = recordButtonImage;
			this.RecordButtonHightlightImage = recordButtonHightlightImage;
			this.RecordButtonIcon = recordButtonIcon;
			this.RecordButtonIconSlash = recordButtonIconSlash;
			this.RecordStopButton = recordStopButton;
			this.RecordStopButtonImage = recordStopButtonImage;
			this.GreedDotImage = greedDotImage;
			this.TotalCorrectLabel = totalCorrectLabel;
			this.CorrectLabel = correctLabel;
			this.RedDotImage = redDotImage;
			this.TotalWrongLabel = totalWrongLabel;
			this.WrongLabel = wrongLabel;
			this.DarkBlueDotImage = darkBlueDotImage;
			this.TotalTotalLabel = totalTotalLabel;
			this.TotalLabel = totalLabel;
			this.SuccessView = successView;
			this.FailedView = failedView;

			Content = rootView;
		}

		/// <summary>
		/// The glyph text is bound by path, such as "Icons.Microphone", to the binding context.
		/// </summary>
		private static FontAwesome CreateIcon(string textPath, double fontSize)
		{
			var icon = new FontAwesome
			{
				FontSize = fontSize,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			icon.SetBinding(Label.TextProperty, textPath);
			return icon;
		}

		private static CachedImage CreateCenteredImage()
		{
			return new CachedImage
			{
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
		}

		private static CachedImage CreateDotImage(int column)
		{
			var image = CreateCenteredImage();
			image.HeightRequest = 16;
			image.WidthRequest = 16;
			Grid.SetRow(image, 0);
			Grid.SetColumn(image, column);
			return image;
		}

		/// <summary>
		/// Row 1 holds the bold total and row 2 the smaller caption.
		/// </summary>
		private static Label CreateResultLabel(int column, int row, string fontSizePath, bool bold)
		{
			var label = new Label { HorizontalOptions = LayoutOptions.Center };
			Grid.SetColumn(label, column);
			Grid.SetRow(label, row);
			label.SetBinding(Label.FontSizeProperty, fontSizePath);
			label.SetDynamicResource(Label.TextColorProperty, "ColorFive");
			if (bold)
				label.FontAttributes = FontAttributes.Bold;
			return label;
		}
	}
}
