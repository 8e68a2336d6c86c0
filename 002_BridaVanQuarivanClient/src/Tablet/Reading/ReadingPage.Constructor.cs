/*
 * Sets up the reading page: loads the XAML, creates the curricula service, hides the navigation
 * bar, gives the chapter list a template built in code, and makes the page its own binding
 * context. Each row of that template binds to ChapterCellViewModel properties by name:
 * BackgroundColor, Title, FontSize.Eighteen, IsSelected, Chapter and IsDownloaded. Renaming any of
 * them there breaks the row binding without a compile error. Download taps in every row go to the
 * page's DownloadChapter_Tapped handler.
 */
using BridaVan.Quarivan.Client.Shared.Controllers;
using BridaVan.Quarivan.Client.Tablet.Reading.CellViewModels;
using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Curricula;
using BridaVan.Quarivan.Reading;
using BridaVan.Quarivan.Reading.Device;
using BridaVan.Quarivan.Shared.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BridaVan.Quarivan.Client.Tablet.Reading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadingPage : ContentPage, IReadingServiceClient, IDeviceStoryPlayerClient
    {
        public ReadingPage()
        {
            InitializeComponent();

            _curriculaService = new CurriculaService();

            NavigationPage.SetHasNavigationBar(this, false);
            // Must come after InitializeComponent, because ChapterListView is only created once
            // the XAML has loaded.
            ChapterListView.ItemTemplate = CreateChapterCellTemplate();

            // Page-level bindings resolve against the page's own members, while each row binds to
            // its own item.
            BindingContext = this;
        }

        private DataTemplate CreateChapterCellTemplate()
        {
            // The factory runs for each row the list builds, so every row gets its own controls
            // and tap recognizer.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Column 0 takes the remaining width, and column 1 is a fixed 65 units for the
                // download button.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });

                // Spans both columns at 0.3 opacity, so the bound selection colour shows as a
                // faint tint across the whole row.
                var background = new Grid { Opacity = 0.3 };
                Grid.SetColumn(background, 0);
                Grid.SetColumnSpan(background, 2);
                background.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                grid.Children.Add(background);

                var titleLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(14, 0, 12, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(titleLabel, 0);
                titleLabel.SetDynamicResource(Label.TextColorProperty, "ColorTwo");
                titleLabel.SetBinding(Label.TextProperty, "Title");
                // The path passes through the FontSize property to its Eighteen member.
                titleLabel.SetBinding(Label.FontSizeProperty, "FontSize.Eighteen");
                grid.Children.Add(titleLabel);

                // A 4-unit strip at the left edge that shows only while IsSelected is true. It is
                // coloured from the same ColorTwo resource as the title text.
                var selectionMarker = new Grid
                {
                    WidthRequest = 4,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(selectionMarker, 0);
                selectionMarker.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
                selectionMarker.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorTwo");
                grid.Children.Add(selectionMarker);

                var downloadButton = new DownloadButton
                {
                    StyleId = "DownloadButton",
                    IconHorizontalLayout = LayoutOptions.Center,
                    IconVerticalLayout = LayoutOptions.Center
                };
                Grid.SetRow(downloadButton, 0);
                Grid.SetColumn(downloadButton, 1);
                downloadButton.SetBinding(DownloadButton.ChapterProperty, "Chapter");
                downloadButton.SetValue(DownloadButton.IconColorProperty, "#FBB03B");
                // The button shows only for downloaded chapters, and it receives the row's Chapter
                // through its own bindable property.
                downloadButton.SetBinding(VisualElement.IsVisibleProperty, "IsDownloaded");
                var downloadTap = new TapGestureRecognizer();
                downloadTap.Tapped += DownloadChapter_Tapped;
                downloadButton.GestureRecognizers.Add(downloadTap);
                grid.Children.Add(downloadButton);

                var cell = new ExtendedViewCell();
                // Each cell gets its own name scope, so registering "DownloadButton" in every row
                // does not collide across rows.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("DownloadButton", downloadButton);
                // The cell's own selected colour is transparent, and selection is shown by the
                // bound background and the marker strip.
                cell.SetValue(ExtendedViewCell.SelectedBackgroundColorProperty, Color.Transparent);
                cell.View = grid;
                return cell;
            });
        }
    }
}
