/*
 * Turns one flash-card deck into a list cell. The constructor builds a zero-padded title from the
 * deck index and picks one of three icon and color looks from the deck status. Each look is
 * applied through setters that raise change notifications, so bound views update.
 */
using System;
using System.Linq;
using Xamarin.Forms;

using BridaVan.Quarivan.Client.Texts;
using BridaVan.Quarivan.Client.Themes;
using BridaVan.Quarivan.FlashCards.Enums;
using BridaVan.Quarivan.FlashCards.Models;

namespace BridaVan.Quarivan.Client.Phone.FlashCards.Decks.CellViewModels
{
    public class DeckCellViewModel : NotifyPropertyChanged
    {
        private bool _isFirstRow;
        private string _circleColor;
        private string _icon;
        private string _iconColor;
        private string _title;
        
        public FontSize FontSize
        {
            get { return FontSize.Instance; }
        }
        public Icons Icons { get; private set; }


        public Deck Deck { get; internal set; }
        
        /// <summary>
        /// Derived from the current icon rather than stored, so it is true only while Icon equals
        /// Icons.Bookmark.
        /// </summary>
        public bool IsBookmarked
        {
            get { return _icon == Icons.Bookmark; }
            set { SetBookmarked(value); }
        }
        public bool IsFirstRow
        {
            get { return _isFirstRow; }
            set { _isFirstRow = value; OnPropertyChanged("IsFirstRow"); }
        }

        public string CircleColor
        {
            get { return _circleColor; }
            set { _circleColor = value; OnPropertyChanged("CircleColor"); }
        }
        public string Icon
        {
            get { return _icon; }
            set { _icon = value; OnPropertyChanged("Icon"); }
        }
        public string IconColor
        {
            get { return _iconColor; }
            set { _iconColor = value; OnPropertyChanged("IconColor"); }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        public DeckCellViewModel(Deck deck, bool isFirstRow)
        {
            var  texts = Text.Instance;
            Deck = deck;
            Icons = new Icons();
            IsFirstRow = isFirstRow;

            Title = deck.Index.ToString();
            // Pads single digits so titles line up: index 7 becomes "07", while 12 stays "12".
            if(deck.Index < 10)
            {
                Title = "0" + Title;
            }

            Title = texts.FlashCards + " " + Title;


            // Bookmarked is checked first, and each early return stops a later branch from
            // overwriting the look already set.
            if (deck.Status == DeckStatus.Bookmarked)
            {
                // Goes through the property setter, which calls SetBookmarked and so SetBookmark.
                IsBookmarked = true; 
                return;
            }

            if(deck.Status == DeckStatus.Opened)
            {
                SetOpenedBook();
                return;
            }

            // Any status that is neither Bookmarked nor Opened gets the closed-book look.
            SetClosedBook();
        }

        private void SetBookmarked(bool isBookmarked)
        {
            if(isBookmarked)
            {
                SetBookmark();
                return;
            }

            // Clearing the bookmark always shows the opened look, even for a deck whose status was
            // never Opened.
            SetOpenedBook();
        }
        private void SetBookmark()
        {
            Icon = Icons.Bookmark;
            CircleColor = "#F3F5F6";
            IconColor = "#C1272D";
        }
        private void SetOpenedBook()
        {
            Icon = Icons.Book;
            CircleColor = "#F3F5F6";
            IconColor = "#F3F5F6";
        }
        private void SetClosedBook()
        {
            Icon = Icons.BookClosed;
            CircleColor = "#80DEEA";
            IconColor = "#80DEEA";
        }
    }
}
