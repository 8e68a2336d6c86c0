/*
 * Runs a speaking lesson. It lists a chapter's lessons from local storage or the server, loads a
 * lecture's phrases, words and pronunciations, and steers a player and a recorder through
 * LectureStatus. The UI calls StartLecture once and then polls OnTeach, which reads player and
 * recorder state, sets the status and pauses playback at a phrase's record or replay point. Three
 * skip-phrase fields remember which phrase's points were already handled, so repeated polls on the
 * same phrase don't trigger them again; Forward and Rewind clear them. Recorder and audio
 * callbacks resume playback unless OnEnd has set DidEndLesson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Speaking.Lessons.Device;
using BridaVan.Quarivan.Speaking.Lessons.Enums;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using BridaVan.Quarivan.Speaking.Lessons.Repositories;
using BridaVan.Quarivan.Speaking.Lessons.Server;
using BridaVan.Quarivan.Speaking.Lessons.Server.Responses;
using BridaVan.Quarivan.Shared.Device;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Shared.Repositories;

namespace BridaVan.Quarivan.Speaking.Lessons
{
    public class LessonsService : IDeviceRecorderClient, ISimpleAudioPlayerClient
    {
        readonly Course _course;
        readonly SpeakingChapter _chapter;
        readonly Lesson _lesson;
        readonly LessonRepository _lessonRepository;
        readonly SharedRepository _sharedRepository;
        readonly LessonsServer _lessonsServer;
        readonly DevicePlayer _player;
        readonly DeviceRecorder _recorder;
        readonly IDeviceLecturePlayerClient _client;
        
        readonly IDeviceTextToSpeech _deviceTextToSpeech;
        
        List<Phrase> _phrases;
        List<Pronunciation> _pronunciations;
        /// <summary>
        /// Phrase whose replay point was already acted on, so later OnTeach polls on the same
        /// phrase don't play the recording again.
        /// </summary>
        Phrase _skipReplaysAtPhrase;
        /// <summary>
        /// Phrase whose end point OnTeach has already seen, so later polls on it return before any
        /// stop-point checks.
        /// </summary>
        Phrase _skipEndsAtPhrase;
        /// <summary>
        /// Phrase whose recording was taken, stopped or skipped, so its record point no longer
        /// pauses the lecture.
        /// </summary>
        Phrase _skipRecordsAtPhrase;
        public LectureStatus LectureStatus { get; set; }
        /// <summary>
        /// OnEnd writes this flag and the callbacks read it. Once it is set, they stop resuming the
        /// player.
        /// </summary>
        public bool DidEndLesson { private get; set; }
        /// <summary>
        /// Builds an instance for lesson lists only. The lesson, player, recorder, client and
        /// text-to-speech stay null, so only GetLessons, OnOpened and the rate-app methods suit an
        /// instance made this way.
        /// </summary>
        public LessonsService(Course course, SpeakingChapter chapter)
        {
            _course = course;
            _chapter = chapter;
            
            _lessonRepository = new LessonRepository();
            _lessonsServer = new LessonsServer();
            _sharedRepository = new SharedRepository();
        }
        
        public LessonsService(Course course, SpeakingChapter chapter, Lesson lesson, IDeviceLecturePlayerClient lecturePlayerClient) : this(course, chapter)
        {
            _lesson = lesson;
            _client = lecturePlayerClient;
            
            _player = new DevicePlayer(chapter, lesson, _client);
            _recorder = new DeviceRecorder(this, this, chapter);

            _deviceTextToSpeech = new DeviceTextToSpeech();
        }
        
        public async Task<List<Lesson>> GetLessons()
        {
            var lessons = _lessonRepository.GetLessons(_chapter);
            var downloadedRecord = _sharedRepository.GetDownloadRecord(_chapter.Id);
            // Stored lessons are used only when the chapter's download record marks speaking as
            // downloaded and the repository holds at least one lesson. Otherwise the list comes
            // from the server.
            if (downloadedRecord != null && downloadedRecord.Speaking && lessons.Any())
            {
                var bookMark = _lessonRepository.GetBookMark(_course);
                if (bookMark == null)
                {
                    return lessons;
                }

                var bookmarked = lessons.FirstOrDefault(x => x.Id == bookMark.LessonID);
                if (bookmarked != null)
                {
                    // The bookmark is stored per course, so only a lesson of this chapter whose Id
                    // matches gets the Bookmarked status.
                    bookmarked.Status = LessonStatus.Bookmarked;
                }
                
                return lessons.OrderBy(x => x.Index).ToList();
            }
            
            // Lessons fetched from the server get no bookmark status.
            lessons = await _lessonsServer.GetLessons(_chapter);
            return lessons.OrderBy(x => x.Index).ToList();
        }
        
        public void OnOpened(Lesson lesson)
        {
            lesson.Status = LessonStatus.Opened;
            _lessonRepository.Save(_course, lesson);
        }
        
        public async Task StartLecture()
        {
            _phrases = _lessonRepository.GetPhrases(_lesson);
            var words = _lessonRepository.GetWords(_lesson);
            _pronunciations = _lessonRepository.GetPronunciations(_lesson);
            
            // If stored phrases or stored words are empty, the whole lecture is fetched again,
            // replacing all three lists.
            if (!_phrases.Any() || !words.Any())
            {
                var getLectureResponse = await _lessonsServer.GetLecture(_lesson);
                
                _phrases = getLectureResponse.Phrases;
                _pronunciations = getLectureResponse.Pronunciations;
                words = getLectureResponse.Words;
            }

            foreach (var phrase in _phrases)
            {
                // Each phrase gets the words whose PhraseId matches its Id.
                phrase.Words = words.Where(x => x.PhraseId == phrase.Id);
            }
            
            // Sorting by StartsAt puts the list in playback order, which the index check for
            // CanForward in OnTeach relies on.
            _phrases = _phrases.OrderBy(x => x.StartsAt).ToList();

            _player.Play();
        }
        
        public bool Play()
        {
            try
            {
                // Tapping play while recording drops the recording and marks the phrase, so its
                // record point won't pause playback again.
                if (_recorder.IsRecording)
                {
                    _recorder.Abort();
                    _skipRecordsAtPhrase = _player.GetCurrentPhrase(_phrases);
                    _player.Play();
                }

                // Playing on while the lecture waits for an answer skips the recording for this
                // phrase.
                if (LectureStatus == LectureStatus.IsWaitingOnAnswer)
                {
                    _skipRecordsAtPhrase = _player.GetCurrentPhrase(_phrases);
                }
                _player.Play();

                LectureStatus = LectureStatus.IsTeaching;
                
                return true;
            }
            catch (Exception e)
            {
                var attributes = new Dictionary<string, string>();
                attributes.Add("LectureStatus", LectureStatus.ToString());
                // Failures are sent to App Center Crashes with the current status, and the caller
                // gets false.
                Crashes.TrackError(e, attributes);
            }

            return false;
        }

        public bool Record()
        {
            try
            {
                var phrase = _player.GetCurrentPhrase(_phrases);
                // While already recording, a new tap restarts recording for the current phrase.
                if (_recorder.IsRecording)
                {
                    _recorder.Abort();
                    _recorder.Record(phrase);

                    return true;
                }
                
                // Otherwise recording starts only while the lecture is waiting on an answer. In
                // any other state the method returns false.
                if (LectureStatus == LectureStatus.IsWaitingOnAnswer)
                {
                    _recorder.Record(phrase);

                    return true;
                }
            }
            catch (Exception e)
            {
                var attributes = new Dictionary<string, string>();
                attributes.Add("Lecture Status", LectureStatus.ToString());
                Crashes.TrackError(e, attributes);
            }

            return false;
        }

        public void Pause()
        {
            // Null when the lesson-list constructor was used.
            if (_player == null)
            {
                return;
            }
            
            if (_player.IsPlaying)
            {
                _player.Pause();
            }
        }

        public void Forward()
        {
            // Skipping is ignored while the student's answer plays or a recording runs.
            if (LectureStatus == LectureStatus.IsListeningToAnswer)
            {
                return;
            }
            
            if (_recorder.IsRecording)
            {
                return;
            }

            if (_player.IsPlaying)
            {
                Pause();
            }
            
            // Play sets the status back to IsTeaching and may set _skipRecordsAtPhrase. The
            // markers are cleared after it, so every stop point of the phrase reached can trigger
            // again.
            _recorder.Abort();
            _player.Forward(_phrases);
            Play();
            _skipReplaysAtPhrase = null;
            _skipEndsAtPhrase = null;
            _skipRecordsAtPhrase = null;
        }

        public void Rewind()
        {
            if (LectureStatus == LectureStatus.IsListeningToAnswer)
            {
                return;
            }
            
            if (_recorder.IsRecording)
            {
                return;
            }

            if (_player.IsPlaying)
            {
                Pause();
            }
            
            _recorder.Abort();
            // Same steps as Forward, moving back a phrase instead.
            _player.Rewind(_phrases);
            Play();
            _skipReplaysAtPhrase = null;
            _skipEndsAtPhrase = null;
            _skipRecordsAtPhrase = null;
        }
        
        /// <summary>
        /// Polled during the lecture. It returns null until StartLecture has loaded the phrases.
        /// </summary>
        public OnTeachResponse OnTeach()
        {
            if (_phrases == null)
            {
                return null;
            }
            
            var response = new OnTeachResponse();
            response.IsBuffering = _player.IsBuffering;
            
            var newLectureStatus = LectureStatus.NotSet;
            var currentPhrase = _player.GetCurrentPhrase(_phrases);
            if (currentPhrase != null)
            {
                var index = _phrases.IndexOf(currentPhrase);
                // CanForward is false on the last phrase, and it keeps its default when no phrase
                // is current.
                response.CanForward = index != _phrases.Count() - 1;
            }
            response.CurrentPhrase = currentPhrase;

            // Later checks override earlier ones, so recording wins over replaying, and replaying
            // wins over playing.
            if (_player.IsPlaying)
            {
                newLectureStatus = LectureStatus.IsTeaching;
            }
            
            if (_recorder.IsReplayingAnswer)
            {
                newLectureStatus = LectureStatus.IsReplayingAnswer;
            }

            if (_recorder.IsRecording)
            {
                newLectureStatus = LectureStatus.IsListeningToAnswer;
                LectureStatus = newLectureStatus;
            }

            // IsWaitingOnAnswer is sticky. If the player is paused at a record point, the new
            // status would be NotSet, and Record would then refuse. The status leaves this state
            // only when recording starts or Play sets IsTeaching.
            if (LectureStatus != LectureStatus.IsWaitingOnAnswer)
            {
                LectureStatus = newLectureStatus;
            }
            response.Status = LectureStatus;
            
            if (newLectureStatus == LectureStatus.IsReplayingAnswer)
            {
                response.Speaker = Speaker.student;
            }
            else if (_player.IsPronunciatorSpeaking(currentPhrase, _pronunciations))
            {
                response.Speaker = Speaker.Pronunciator;
            }
            else
            {
                response.Speaker = Speaker.Teacher;
            }

            // At the last phrase's end point, the lecture ends here only when no recording of that
            // phrase exists.
            if (_player.DidHitEndsAt(currentPhrase) && _player.IsLastPhrase(_phrases, currentPhrase) && !_recorder.RecordingExists(currentPhrase))
            {
                _client?.LectureEnded();
            }
            
            // Stop points are acted on only while teaching.
            if (LectureStatus != LectureStatus.IsTeaching)
            {
                return response;
            }

            if (_skipReplaysAtPhrase == currentPhrase || _skipEndsAtPhrase == currentPhrase)
            {
                return response;
            }

            // At a replay point with a recording, the lecture pauses and plays the student's
            // recording back. The phrase is marked so the replay happens once.
            if (_player.ReplayAtIsHit(currentPhrase) && _recorder.RecordingExists(currentPhrase))
            {
                _player.Pause();
                LectureStatus = LectureStatus.IsListeningToAnswer;
                response.Status = LectureStatus;
                _skipReplaysAtPhrase = currentPhrase;
                _recorder.Play();
                return response;
            }

            // At a record point not yet handled, the lecture pauses and waits for the student to
            // record.
            if (_skipRecordsAtPhrase != response.CurrentPhrase && _player.DidHitRecordsAt(response.CurrentPhrase))
            {
                _player.Pause();
                LectureStatus = LectureStatus.IsWaitingOnAnswer;
                response.Status = LectureStatus;
            }

            // Marks the end as seen, so later polls on this phrase return early.
            if (_player.DidHitEndsAt(response.CurrentPhrase))
            {
                _skipEndsAtPhrase = currentPhrase;
            }
            
            return response;
        }

        /// <summary>
        /// The recorder calls this once a recording is captured. The phrase is marked as done and
        /// the lecture resumes.
        /// </summary>
        public void OnRecordingCaptured()
        {
            if (DidEndLesson)
            {
                return;
            }
            
            _skipRecordsAtPhrase = _player.GetCurrentPhrase(_phrases);
            _player.Play();
        }

        /// <summary>
        /// When an audio file finishes, the lecture ends on the last phrase and otherwise resumes.
        /// </summary>
        public void OnFinishedPlayingAudioFile()
        {
            if (DidEndLesson)
            {
                return;
            }

            if (_player.IsLastPhrase(_phrases))
            {
                _client?.LectureEnded();
                return;
            }
            _player.Play();
        }
        
        public bool RecordStop()
        {
            try
            {
                // The throw sends a stop tap made while idle into the catch, so it is reported and
                // false is returned.
                if (!_recorder.IsRecording)
                {
                    throw new Exception($"Record Stop button tapped when recorder is not recording. {LectureStatus}");
                }

                _recorder.Stop();
                _skipRecordsAtPhrase = _player.GetCurrentPhrase(_phrases);
                
                if (!DidEndLesson)
                {
                    _player.Play();
                }
                
                return true;
            }
            catch (Exception e)
            {
                var attributes = new Dictionary<string, string>();
                attributes.Add("Lecture Status", LectureStatus.ToString());
                Crashes.TrackError(e, attributes);
            }

            return false;
        }

        public async Task<bool> Pronounce(Word word)
        {
            return await _deviceTextToSpeech.Speak(_course, word.Target);
        }

        public bool DidAgreeToRateApp()
        {
            var userSettings = _sharedRepository.GetUserSettings();
            if (userSettings == null)
            {
                return false;
            }
            
            // A default DateTime means the agreement was never stored.
            if (userSettings.RatedAppDateTime == default)
            {
                return false;
            }

            return true;
        }

        public void OnAgreedToRateApp()
        {
            var userSettings = _sharedRepository.GetUserSettings();
            if (userSettings == null)
            {
                // Creates settings when none are stored yet, so the agreement is always saved.
                userSettings = new UserSettings();
            }

            userSettings.RatedAppDateTime = DateTime.Now;
            _sharedRepository.Save(userSettings);
        }

        /// <summary>
        /// Sets the flag first so recorder callbacks arriving afterwards do not restart playback,
        /// then stops the recorder, the replay and the shared player before letting the player go.
        /// </summary>
        public void OnEnd()
        {
            DidEndLesson = true;
            _recorder?.OnEnd();
            _player?.OnEnd();
        }
    }
}
