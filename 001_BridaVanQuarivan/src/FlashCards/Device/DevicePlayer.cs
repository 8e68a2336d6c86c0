using System;
using BridaVan.Quarivan.FlashCards.Models;
using BridaVan.Quarivan.FlashCards.Repositories;
using BridaVan.Quarivan.Shared.Models;
using MediaManager;
using MediaManager.Library;
using MediaManager.Media;
using Xamarin.Essentials;

namespace BridaVan.Quarivan.FlashCards.Device
{
    /// <summary>
    /// Plays the cards of one deck through the shared MediaManager instance: a card's downloaded
    /// file when it exists, its streamed source otherwise. Each Play starts the card from the
    /// beginning.
    /// </summary>
    public class DevicePlayer
    {
        #region Properties

        private readonly Deck _deck;
        private readonly IDevicePlayerClient _client;
        private readonly DeviceStorage _deviceStorage;
        private readonly FlashCardRepository _repository;
        private readonly IMediaManager _mediaManager;

        /// <summary>
        /// Set by Play and cleared by Pause, OnEnd and the end of the card, so events of media that
        /// another player started on the shared manager are not passed on.
        /// </summary>
        private bool _isPlayingFlashCard;

        public bool IsPlaying => _mediaManager.IsPlaying();

        #endregion Properties

        #region Constructors

        public DevicePlayer(IDevicePlayerClient client, Deck deck)
        {
            _client = client;
            _deck = deck;
            _deviceStorage = new DeviceStorage();
            _repository = new FlashCardRepository();
            _mediaManager = CrossMediaManager.Current;

            _mediaManager.MediaItemFinished += MediaManagerOnMediaItemFinished;
            _mediaManager.MediaItemFailed += MediaManagerOnMediaItemFailed;
        }

        #endregion Constructors

        #region Methods

        private void MediaManagerOnMediaItemFinished(object sender, MediaItemEventArgs e)
        {
            if (!_isPlayingFlashCard)
            {
                return;
            }

            _isPlayingFlashCard = false;
            _client?.OnFinishedPlayingFlashCard();
        }

        private void MediaManagerOnMediaItemFailed(object sender, MediaItemFailedEventArgs e)
        {
            if (!_isPlayingFlashCard)
            {
                return;
            }

            _isPlayingFlashCard = false;
            _client?.MediaItemFailed();
        }

        /// <summary>
        /// The chapter row is read on every call, so a download that finished after this player
        /// was built is used at once. A chapter not downloaded streams the card.
        /// </summary>
        public void Play(FlashCard flashCard)
        {
            var flashCardChapter = _repository.GetFlashCardChapter(_deck.ChapterId);

            string uri;
            if (flashCardChapter != null && _deviceStorage.FileExists(flashCardChapter, _deck, flashCard))
            {
                uri = _deviceStorage.GetLocalAudioFile(flashCardChapter, _deck, flashCard);
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    uri = "file://" + new Uri(uri).AbsolutePath;
                }
            }
            else
            {
                uri = DataStorage.GetFlashCardAudio(1, _deck.Container, flashCard.File);
            }

            _isPlayingFlashCard = true;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                _mediaManager.Play(new MediaItem
                {
                    MediaUri = uri
                }, TimeSpan.Zero);
            });
        }

        public void Pause()
        {
            _isPlayingFlashCard = false;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                if (_mediaManager.IsPlaying())
                {
                    _mediaManager.Pause();
                }
            });
        }

        /// <summary>
        /// Ends the session: stops the card and unhooks the handlers from the shared manager. The
        /// player must not be used after this.
        /// </summary>
        public void OnEnd()
        {
            _isPlayingFlashCard = false;
            _mediaManager.MediaItemFinished -= MediaManagerOnMediaItemFinished;
            _mediaManager.MediaItemFailed -= MediaManagerOnMediaItemFailed;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                if (_mediaManager.IsPlaying())
                {
                    _mediaManager.Stop();
                }
            });
        }

        #endregion Methods
    }
}
