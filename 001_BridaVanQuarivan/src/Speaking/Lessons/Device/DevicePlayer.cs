/*
 * Plays one lesson's audio for a speaking chapter and answers timing questions about the current
 * playback position. Play starts the item once, using a downloaded local file when one exists and
 * a remote URI otherwise. Later calls either switch to the local file once it appears or simply
 * resume, and every start or resume is posted to the main thread. The phrase queries compare the
 * player's Position with Phrase and Pronunciation time windows, and Forward and Rewind seek
 * relative to those windows. Failures from the player or from Play reach the client through
 * MediaItemFailed, and OnEnd detaches the handlers and disposes the player.
 */
using System;
using System.Linq;
using BridaVan.Quarivan.Shared.Device;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using MediaManager;
using Xamarin.Forms;
using MediaItem = MediaManager.Library.MediaItem;

namespace BridaVan.Quarivan.Speaking.Lessons.Device
{
    public class DevicePlayer 
    {
        private readonly Lesson _lesson;
        private readonly IAudioPlayer _mediaManager;
        private DeviceStorage _deviceStorage;
        private readonly SpeakingChapter _chapter;
        
        /// <summary>
        /// May be null; every callback goes through the null-conditional operator, so a player
        /// without a client still works.
        /// </summary>
        private readonly IDeviceLecturePlayerClient _client;
        /// <summary>
        /// Set by the first Play that gets past the IsPlaying check; after that Play never builds a
        /// fresh item, it only swaps to the local file or resumes.
        /// </summary>
        private bool _didInitPlay;
        /// <summary>
        /// True once playback runs from the downloaded file; it stops Play from reloading the
        /// chapter and from swapping sources again.
        /// </summary>
        private bool _didUseLocalFile;

        public bool IsPlaying => _mediaManager.IsPlaying;
        public bool IsBuffering => _mediaManager.IsBuffering;

        public DevicePlayer(SpeakingChapter speakingChapter, Lesson lesson, IDeviceLecturePlayerClient client)
        {
            _client = client;
            _chapter = speakingChapter;
            _lesson = lesson;
            
            // On iOS the player comes from the dependency service as a new instance, and elsewhere
            // an AudioPlayer is constructed directly; either way this object owns its player, and
            // OnEnd disposes it.
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                _mediaManager = DependencyService.Get<IAudioPlayer>(DependencyFetchTarget.NewInstance);
            }
            else
            {
                _mediaManager = new AudioPlayer();
            }
            
            // This storage is rebuilt in Play until a local file is used, so this copy serves only
            // until the first Play.
            _deviceStorage = new DeviceStorage(speakingChapter);

            _mediaManager.MediaItemFinished += MediaManagerOnMediaItemFinished;
            _mediaManager.MediaItemFailed += MediaManagerOnMediaItemFailed;
        }

        /// <summary>
        /// A failure the player reports takes the same path as an exception caught in Play.
        /// </summary>
        private void MediaManagerOnMediaItemFailed(object sender, MediaManager.Media.MediaItemFailedEventArgs e)
        {
            _client?.MediaItemFailed();
        }

        private void MediaManagerOnMediaItemFinished(object sender, MediaManager.Media.MediaItemEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Does nothing while already playing, so a new startsAt is ignored then. A default
        /// startsAt (TimeSpan.Zero) means no explicit position: the first start passes it through,
        /// a source swap keeps the current Position, and a resume does not seek, so
        /// Play(TimeSpan.Zero) cannot jump back to the start on resume.
        /// </summary>
        public void Play(TimeSpan startsAt = default)
        {
            try
            {
                if (_mediaManager.IsPlaying)
                {
                    return;
                }

                // Until a local file is in use, the chapter is fetched again and the storage
                // rebuilt, so FileExists below looks under the chapter as the repository now
                // returns it, Version included.
                if (!_didUseLocalFile)
                {
                    var repository = new Speaking.Lessons.Repositories.LessonRepository();
                    var chapter = repository.GetSpeakingChapter(_chapter.Id);

                    _deviceStorage = new DeviceStorage(chapter);
                }
                
                if (!_didInitPlay)
                {
                    // Set before the path is resolved, so even if resolving throws, later calls go
                    // to the swap or resume branches.
                    _didInitPlay = true;

                    string path;
                    if (_deviceStorage.FileExists(_lesson))
                    {
                        _didUseLocalFile = true;
                        path = _deviceStorage.GetLocalAudioFile(_lesson);
                    }
                    else
                    {
                        path = Shared.Models.DataStorage.GetSpeakingLectureAudioRandom(_lesson.File);
                    }

                    // The start is posted to the main thread, so Play returns before playback
                    // begins and IsPlaying can still be false right after.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        _mediaManager.Play(new MediaItem() {MediaUri = path}, startsAt);
                    });
                }
                else if(!_didUseLocalFile && _deviceStorage.FileExists(_lesson))
                {
                    // Reached when playback began from the remote URI and the download has
                    // finished since; the local file replaces the stream.
                    var position = startsAt;
                    // A default startsAt carries over the current Position: streaming at 42 s
                    // continues from the local file at 42 s.
                    if(startsAt == default)
                    {
                        position = _mediaManager.Position;
                    }
                    var localFile = _deviceStorage.GetLocalAudioFile(_lesson);
                    var localMediaItem = new MediaItem(localFile);
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        _mediaManager.Play(localMediaItem, position);
                    });
                    // Set immediately, although the swap runs later on the main thread, so a
                    // second Play before then takes the resume branch.
                    _didUseLocalFile = true;
                }
                else
                {
                    // Plain resume of the current item, seeking first only when a non-default
                    // startsAt is given.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        if (startsAt != default)
                        {
                            _mediaManager.SeekTo(startsAt);
                        }
                        _mediaManager.Play();
                    });
                }
            }
            catch (Exception)
            {
                // Any exception thrown synchronously, including one from the repository or the
                // file checks, becomes a MediaItemFailed callback instead of reaching the caller.
                _client?.MediaItemFailed();
            }
        }

        public void Pause()
        {
            if(_mediaManager.IsPlaying)
            {
                _mediaManager.Pause();
            }
        }

        /// <summary>
        /// Returns the first phrase in list order whose inclusive StartsAt to EndsAt window holds
        /// Position minus 200 ms, or null between phrases. Example: at Position 10.15 s the lookup
        /// time is 9.95 s, so a phrase starting at 10.0 s is not yet current.
        /// </summary>
        public Phrase GetCurrentPhrase(System.Collections.Generic.List<Phrase> phrases)
        {
            var currentTime = _mediaManager.Position.Subtract(TimeSpan.FromMilliseconds(200));
            return phrases.FirstOrDefault(x => x.StartsAt <= currentTime && currentTime <= x.EndsAt);
        }
        
        /// <summary>
        /// True inside any pronunciation window (inclusive), or strictly between 600 ms after
        /// AsksAt and ReplaysAt. Example: AsksAt 5 s and ReplaysAt 9 s give true from just after
        /// 5.6 s until just before 9 s. A null phrase gives false without checking pronunciations.
        /// </summary>
        public bool IsPronunciatorSpeaking(Phrase phrase, System.Collections.Generic.List<Pronunciation> pronunciations)
        {
            if (phrase == null)
            {
                return false;
            }

            var currentTime = _mediaManager.Position;
            var match = pronunciations.FirstOrDefault(x => x.StartsAt <= currentTime && currentTime <= x.EndsAt);
            if (match != null)
            {
                return true;
            }

            var speakingStart = phrase.AsksAt.Add(TimeSpan.FromMilliseconds(600));
            var speakingEnd = phrase.ReplaysAt;
            if (speakingStart < currentTime && currentTime < speakingEnd)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// True for the 500 ms after ReplaysAt, inclusive at both ends, so polling Position at
        /// intervals longer than 500 ms can miss it.
        /// </summary>
        public bool ReplayAtIsHit(Phrase phrase)
        {
            if (phrase == null)
            {
                return false;
            }

            var start = phrase.ReplaysAt;
            var current = _mediaManager.Position;
            var end = start + TimeSpan.FromMilliseconds(500);
            if (start <= current && current <= end)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Same 500 ms inclusive window, anchored at AsksAt.
        /// </summary>
        public bool DidHitRecordsAt(Phrase phrase)
        {
            if (phrase == null)
            {
                return false;
            }

            var start = phrase.AsksAt;
            var current = _mediaManager.Position;
            var end = start + TimeSpan.FromMilliseconds(500);
            if (start <= current && current <= end)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Same 500 ms window, anchored at EndsAt; GetCurrentPhrase stops matching 200 ms after
        /// EndsAt, so this window outlasts the phrase being current.
        /// </summary>
        public bool DidHitEndsAt(Phrase phrase)
        {
            if (phrase == null)
            {
                return false;
            }

            var current = _mediaManager.Position;
            var start = phrase.EndsAt;
            var end = start + TimeSpan.FromMilliseconds(500);
            if (start <= current && current <= end)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the phrase at the current position, so between phrases the answer is false.
        /// </summary>
        public bool IsLastPhrase(System.Collections.Generic.List<Phrase> phrases)
        {
            var currentPhrase = GetCurrentPhrase(phrases);
            return IsLastPhrase(phrases, currentPhrase);
        }
        
        /// <summary>
        /// A phrase is last when no phrase starts after it. The list order does not matter; no
        /// phrase (between phrases) is not last.
        /// </summary>
        public bool IsLastPhrase(System.Collections.Generic.List<Phrase> phrases, Phrase currentPhrase)
        {
            if (currentPhrase == null)
            {
                return false;
            }

            // Only StartsAt is compared, so a phrase that shares the current StartsAt does not
            // count as a later one.
            var nextPhrases = phrases.FirstOrDefault(x => x.StartsAt > currentPhrase.StartsAt);
            if (nextPhrases == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Seeks to 510 ms past the current phrase's EndsAt; the lookup then reads EndsAt plus 310
        /// ms, so the phrase no longer matches, and the seek is also past the 500 ms DidHitEndsAt
        /// window. Between phrases it does nothing.
        /// </summary>
        public void Forward(System.Collections.Generic.List<Phrase> phrases)
        {
            var currentPhrase = GetCurrentPhrase(phrases);
            if (currentPhrase == null)
            {
                return;
            }

            _mediaManager.SeekTo(currentPhrase.EndsAt.Add(TimeSpan.FromMilliseconds(510)));
        }
        
        public void Rewind(System.Collections.Generic.List<Phrase> phrases)
        {
            var currentPhrase = GetCurrentPhrase(phrases);
            if (currentPhrase == null)
            {
                return;
            }

            // The previous phrase is taken by list position, so the list has to be in playback
            // order for Rewind to step back by one phrase.
            var index = phrases.IndexOf(currentPhrase);
            
            // After AsksAt the current phrase restarts; at or before AsksAt the previous phrase
            // starts instead, and on the first phrase nothing happens. Both targets are StartsAt
            // plus 510 ms, which GetCurrentPhrase sees as that phrase if it lasts longer than 310
            // ms.
            if (_mediaManager.Position > currentPhrase.AsksAt)
            {
                _mediaManager.SeekTo(currentPhrase.StartsAt.Add(TimeSpan.FromMilliseconds(510)));
            }
            else if (index != 0)
            {
                var rewindPhrase = phrases[index - 1];
                _mediaManager.SeekTo(rewindPhrase.StartsAt.Add(TimeSpan.FromMilliseconds(510)));
            }
        }

        public void OnEnd()
        {
            // Handlers are removed first, so a failure raised while stopping is not reported to
            // the client.
            _mediaManager.MediaItemFinished -= MediaManagerOnMediaItemFinished;
            _mediaManager.MediaItemFailed -= MediaManagerOnMediaItemFailed;
            // Posted like Play, so it also stops a Play still waiting and an item still loading,
            // which IsPlaying does not report.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                _mediaManager.Pause();
                _mediaManager.Dispose();
            });
        }
    }
}
