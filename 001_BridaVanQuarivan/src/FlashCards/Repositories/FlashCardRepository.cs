using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BridaVan.Quarivan.FlashCards.Models;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Shared.Repositories;
using SQLite;
using Xamarin.Essentials;

namespace BridaVan.Quarivan.FlashCards.Repositories
{
    /// <summary>
    /// Keeps each flash card record kind in its own SQLite file under the app data directory, so a
    /// lock on one file does not block the others. User settings and download records are the
    /// shared ones, kept by SharedRepository.
    /// </summary>
    public class FlashCardRepository
    {
        #region Properties

        private readonly ISharedRepository _sharedRepository;

        private SQLiteConnection _dbChapter;
        private SQLiteConnection _dbDeck;
        private SQLiteConnection _dbFlashCard;
        private SQLiteConnection _dbWord;
        private SQLiteConnection _dbOpenedDeck;
        private SQLiteConnection _dbBookMark;

        /// <summary>
        /// Opens the chapter database on first use and creates its table; later calls reuse the
        /// same connection.
        /// </summary>
        private SQLiteConnection DBChapter
        {
            get
            {
                if (_dbChapter != null)
                {
                    return _dbChapter;
                }

                var path = Path.Combine(FileSystem.AppDataDirectory, "FlashCards-Chapter.db");
                _dbChapter = new SQLiteConnection(path);
                _dbChapter.CreateTable<FlashCardChapter>();
                return _dbChapter;
            }
        }

        private SQLiteConnection DBDeck
        {
            get
            {
                if (_dbDeck != null)
                {
                    return _dbDeck;
                }

                var path = Path.Combine(FileSystem.AppDataDirectory, "FlashCards-Deck.db");
                _dbDeck = new SQLiteConnection(path);
                _dbDeck.CreateTable<Deck>();
                return _dbDeck;
            }
        }

        private SQLiteConnection DBFlashCard
        {
            get
            {
                if (_dbFlashCard != null)
                {
                    return _dbFlashCard;
                }

                var path = Path.Combine(FileSystem.AppDataDirectory, "FlashCards-FlashCard.db");
                _dbFlashCard = new SQLiteConnection(path);
                _dbFlashCard.CreateTable<FlashCard>();
                return _dbFlashCard;
            }
        }

        private SQLiteConnection DBWord
        {
            get
            {
                if (_dbWord != null)
                {
                    return _dbWord;
                }

                var path = Path.Combine(FileSystem.AppDataDirectory, "FlashCards-Word.db");
                _dbWord = new SQLiteConnection(path);
                _dbWord.CreateTable<Word>();
                return _dbWord;
            }
        }

        private SQLiteConnection DBOpenedDeck
        {
            get
            {
                if (_dbOpenedDeck != null)
                {
                    return _dbOpenedDeck;
                }

                var path = Path.Combine(FileSystem.AppDataDirectory, "FlashCards-OpenedDeck.db");
                _dbOpenedDeck = new SQLiteConnection(path);
                _dbOpenedDeck.CreateTable<OpenedDeck>();
                return _dbOpenedDeck;
            }
        }

        private SQLiteConnection DBBookMark
        {
            get
            {
                if (_dbBookMark != null)
                {
                    return _dbBookMark;
                }

                var path = Path.Combine(FileSystem.AppDataDirectory, "FlashCards-BookMark.db");
                _dbBookMark = new SQLiteConnection(path);
                _dbBookMark.CreateTable<BookMark>();
                return _dbBookMark;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Opens all six databases up front. A "database is locked" error is ignored here, so that
        /// connection stays null and the next use of its property tries to open it again.
        /// </summary>
        public FlashCardRepository()
        {
            _sharedRepository = new SharedRepository();

            Open(() => DBChapter);
            Open(() => DBDeck);
            Open(() => DBFlashCard);
            Open(() => DBWord);
            Open(() => DBOpenedDeck);
            Open(() => DBBookMark);
        }

        #endregion Constructors

        #region Methods

        private static void Open(Func<SQLiteConnection> connection)
        {
            try
            {
                var _ = connection();
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Null when no settings are stored yet.
        /// </summary>
        public UserSettings GetUserSettings()
        {
            return _sharedRepository.GetUserSettings();
        }

        public void Save(UserSettings userSettings)
        {
            _sharedRepository.Save(userSettings);
        }

        /// <summary>
        /// The record CurriculaService writes once every component of the chapter is downloaded;
        /// null when there is none.
        /// </summary>
        public DownloadRecord GetDownloadRecord(Guid chapterId)
        {
            return _sharedRepository.GetDownloadRecord(chapterId);
        }

        /// <summary>
        /// Returns null when the chapter was never stored; a locked database reads the same way.
        /// </summary>
        public FlashCardChapter GetFlashCardChapter(Guid chapterId)
        {
            try
            {
                return DBChapter.Table<FlashCardChapter>().FirstOrDefault(x => x.Id == chapterId);
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Saving the chapter row stores its version, which marks the download as done.
        /// </summary>
        public void Save(FlashCardChapter flashCardChapter)
        {
            try
            {
                DBChapter.InsertOrReplace(flashCardChapter);
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }

                Thread.Sleep(100);
                Save(flashCardChapter);
            }
        }

        /// <summary>
        /// Replaces a chapter's decks: old rows for the chapter are deleted first, so decks dropped
        /// from the new list do not survive. One transaction, so the deck list read while the
        /// chapter downloads is never a part of it.
        /// </summary>
        public void Save(Guid chapterId, List<Deck> decks)
        {
            try
            {
                DBDeck.RunInTransaction(() =>
                {
                    DeleteDecks(chapterId);
                    foreach (var deck in decks)
                    {
                        DBDeck.InsertOrReplace(deck);
                    }
                });
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }

                Thread.Sleep(100);
                Save(chapterId, decks);
            }
        }

        /// <summary>
        /// Materialises the matching rows with ToList before deleting, so the loop does not delete
        /// from a query that is still being read.
        /// </summary>
        private void DeleteDecks(Guid chapterId)
        {
            var decks = DBDeck.Table<Deck>().Where(x => x.ChapterId == chapterId).ToList();
            foreach (var deck in decks)
            {
                DBDeck.Delete(deck);
            }
        }

        public void Save(Guid chapterId, List<FlashCard> flashCards)
        {
            try
            {
                DeleteFlashCards(chapterId);
                foreach (var flashCard in flashCards)
                {
                    DBFlashCard.InsertOrReplace(flashCard);
                }
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }

                Thread.Sleep(100);
                Save(chapterId, flashCards);
            }
        }

        private void DeleteFlashCards(Guid chapterId)
        {
            var flashCards = DBFlashCard.Table<FlashCard>().Where(x => x.ChapterId == chapterId).ToList();
            foreach (var flashCard in flashCards)
            {
                DBFlashCard.Delete(flashCard);
            }
        }

        public void Save(Guid chapterId, List<Word> words)
        {
            try
            {
                DeleteWords(chapterId);
                foreach (var word in words)
                {
                    DBWord.InsertOrReplace(word);
                }
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }

                Thread.Sleep(100);
                Save(chapterId, words);
            }
        }

        private void DeleteWords(Guid chapterId)
        {
            var words = DBWord.Table<Word>().Where(x => x.ChapterId == chapterId).ToList();
            foreach (var word in words)
            {
                DBWord.Delete(word);
            }
        }

        private void DeleteOpenedDecks(Guid chapterId)
        {
            var openedDecks = DBOpenedDeck.Table<OpenedDeck>().Where(x => x.ChapterId == chapterId).ToList();
            foreach (var openedDeck in openedDecks)
            {
                DBOpenedDeck.Delete(openedDeck);
            }
        }

        /// <summary>
        /// Removes the chapter row and the chapter's decks, cards, words and opened decks. The
        /// course's bookmark is kept, so its deck shows bookmarked when the decks are listed again.
        /// </summary>
        public void Delete(Chapter chapter)
        {
            try
            {
                DeleteDecks(chapter.Id);
                DeleteFlashCards(chapter.Id);
                DeleteWords(chapter.Id);
                DeleteOpenedDecks(chapter.Id);

                var flashCardChapter = GetFlashCardChapter(chapter.Id);
                if (flashCardChapter != null)
                {
                    DBChapter.Delete(flashCardChapter);
                }
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }

                Thread.Sleep(100);
                Delete(chapter);
            }
        }

        /// <summary>
        /// Returns the chapter's decks in Index order; an empty list if the database is locked.
        /// </summary>
        public List<Deck> GetDecks(Chapter chapter)
        {
            try
            {
                return DBDeck.Table<Deck>().Where(x => x.ChapterId == chapter.Id).OrderBy(x => x.Index).ToList();
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }

            return new List<Deck>();
        }

        /// <summary>
        /// All stored cards of a chapter; an empty list if the database is locked.
        /// </summary>
        public List<FlashCard> GetFlashCards(Guid chapterId)
        {
            try
            {
                return DBFlashCard.Table<FlashCard>().Where(x => x.ChapterId == chapterId).ToList();
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }

            return new List<FlashCard>();
        }

        public List<FlashCard> GetFlashCards(Deck deck)
        {
            try
            {
                return DBFlashCard.Table<FlashCard>().Where(x => x.DeckId == deck.Id).ToList();
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }

            return new List<FlashCard>();
        }

        public List<Word> GetWords(Deck deck)
        {
            try
            {
                return DBWord.Table<Word>().Where(x => x.DeckId == deck.Id).ToList();
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }

            return new List<Word>();
        }

        /// <summary>
        /// Records the deck as opened and moves the course's one bookmark to it.
        /// </summary>
        public void Opened(Course course, Chapter chapter, Deck deck)
        {
            try
            {
                DBOpenedDeck.InsertOrReplace(new OpenedDeck
                                             {
                                                 ID = deck.Id,
                                                 ChapterId = chapter.Id
                                             });
                DBBookMark.InsertOrReplace(new BookMark
                                           {
                                               CourseID = course.Id,
                                               DeckId = deck.Id
                                           });
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }

                Thread.Sleep(100);
                Opened(course, chapter, deck);
            }
        }

        public List<OpenedDeck> GetOpenedDecks(Chapter chapter)
        {
            try
            {
                return DBOpenedDeck.Table<OpenedDeck>().Where(x => x.ChapterId == chapter.Id).ToList();
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }

            return new List<OpenedDeck>();
        }

        /// <summary>
        /// Returns null when the course has no bookmark.
        /// </summary>
        public BookMark GetBookMark(Course course)
        {
            try
            {
                return DBBookMark.Table<BookMark>().FirstOrDefault(x => x.CourseID == course.Id);
            }
            catch (Exception e)
            {
                if (e.Message != "database is locked")
                {
                    throw;
                }
            }

            return null;
        }

        #endregion Methods
    }
}
