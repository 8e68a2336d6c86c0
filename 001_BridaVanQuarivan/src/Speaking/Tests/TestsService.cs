/*
 * Runs a speaking test: it loads the test's questions and accepted answers, plays the test audio
 * question by question, pauses at each stop mark for a spoken answer, and grades it. OnLoad must
 * run first, filling Questions and the answers from SQLite or, when no questions are stored, from
 * the server, then restoring each question's status from saved translations. NextQuestion picks
 * the first unanswered question, and Execute, called repeatedly, watches the player time to pause
 * for an answer or move on after a failed one. SubmitAnswer grades the phrase, saves a
 * translation, and posts a wrong answer in the background.
 */
using System;
using BridaVan.Quarivan.Speaking.Chapters.Models;
using BridaVan.Quarivan.Shared.Device;
using Xamarin.Forms;
using BridaVan.Quarivan.Speaking.Tests.Device;
using BridaVan.Quarivan.Speaking.Tests.Enums;
using BridaVan.Quarivan.Speaking.Tests.Models;
using BridaVan.Quarivan.Speaking.Tests.Repositories;
using System.Threading.Tasks;
using BridaVan.Quarivan.Speaking.Tests.Server;
using System.Collections.Generic;
using BridaVan.Quarivan.Shared.Models;
using BridaVan.Quarivan.Speaking.Lessons.Models;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using System.Threading;

namespace BridaVan.Quarivan.Speaking.Tests
{
    public class TestsService : ISpeechRecognitionParent
    {
        private readonly SpeakingChapter _chapter;
        private readonly Course _course;
        private readonly TestRepository _testRepository;
        private readonly TestsServer _testsServer;
        private readonly Test _test;
        private readonly ISpeechRecognition _deviceSpeechRecognition;
        private readonly ISoundPlayer _soundPlayer;
        private readonly DevicePlayer _devicePlayer;
        private readonly ISpeechRecognitionParent _speechRecognitionParent;
        /// <summary>
        /// The question now playing or awaiting an answer; null before the first NextQuestion and
        /// after the last one, which Play, Execute and SubmitAnswer check for.
        /// </summary>
        private Question _question;
        /// <summary>
        /// Every accepted answer of the test, filled by OnLoad; SubmitAnswer filters it by
        /// question.
        /// </summary>
        private List<Answer> _answers;

        /// <summary>
        /// Play proceeds only in IsTeaching or IsWaitingOnAnswer, and NextQuestion sets IsTeaching.
        /// </summary>
        public TestState State { get; private set; }
        public List<Question> Questions { get; set; }

        /// <summary>
        /// Sets only what GetTests needs; the test, player, recogniser and sound player stay null,
        /// which OnEnd and Pause tolerate through their null checks.
        /// </summary>
        public TestsService(Course course, SpeakingChapter chapter)
        {
            _chapter = chapter;
            _course = course;
            _testRepository = new TestRepository();
            _testsServer = new TestsServer();
        }

        /// <summary>
        /// Constructor for running one test; it asks DependencyService for new instances of the
        /// recogniser and sound player rather than shared ones.
        /// </summary>
        public TestsService(ISpeechRecognitionParent speechRecognitionParent, IDevicePlayerClient devicePlayerClient, Course course, SpeakingChapter chapter, Test test) : this(course, chapter)
        {            
            _test = test;
            _speechRecognitionParent = speechRecognitionParent;
            _devicePlayer = new DevicePlayer(devicePlayerClient, chapter, test);
            _deviceSpeechRecognition = DependencyService.Get<ISpeechRecognition>(DependencyFetchTarget.NewInstance);
            _soundPlayer = DependencyService.Get<ISoundPlayer>(DependencyFetchTarget.NewInstance);
            // The results come here first, so the listening state ends before the page sees them.
            _deviceSpeechRecognition.SetParent(this);
        }

        /// <summary>
        /// The three reads run at once on pool threads. Question and answer read failures are
        /// captured and rethrown after all three finish, while a failed translation read faults its
        /// own task, so WhenAll throws that instead.
        /// </summary>
        public async Task OnLoad()
        {
            Exception exception = null;
            List<Translation> translations = null;
            var questionsTask = Task.Run(() =>
            {
                try
                {
                    Questions = _testRepository.GetQuestions(_test.Id);
                }
                catch(Exception ex)
                {
                    exception = ex;
                }
            });
            var answerTask = Task.Run(() =>
            {
                try
                {
                    _answers = _testRepository.GetAnswers(_test.Id);
                }
                catch(Exception ex)
                {
                    exception = ex;
                }
            });
            var translationsTask = Task.Run(() =>
            {
                translations = _testRepository.GetTranslations(_test.Id);
            });
            
            await Task.WhenAll(answerTask, questionsTask, translationsTask);

            if(exception != null)
            {
                throw exception;
            }

            // A locked read also returns an empty list and so leads here. Server results replace
            // the answers too and are only held in memory by this method.
            if (!Questions.Any())
            {
                var testHolder = await _testsServer.GetTest(_test.Id);
                Questions = testHolder.Questions;
                _answers = testHolder.Answers;
            }

            // Saved results restore each question's status, skipping translations for unknown
            // questions. Example: a translation with QuestionId Q2 and Status Passed marks Q2
            // Passed, so NextQuestion skips it.
            foreach(var translation in translations)
            {
                var question = Questions.FirstOrDefault(x => x.Id == translation.QuestionId);
                if(question != null)
                {
                    question.Status = translation.Status;
                }
            }
        }

        /// <summary>
        /// Stored tests win; the server is asked only when none are stored or the read hit a lock,
        /// and its result is not saved here.
        /// </summary>
        public async Task<List<Test>> GetTests()
        {
            var tests = _testRepository.GetTests(_chapter);
            if (tests.Any())
            {
                return tests;
            }

            tests = await _testsServer.GetTests(_chapter);
            return tests;
        }

        /// <summary>
        /// Stops recording, pauses playback, then lets the player finish.
        /// </summary>
        public void OnEnd()
        {
            _deviceSpeechRecognition?.EndRecording();
            Pause();
            _devicePlayer?.OnEnd();
        }

        public void Pause()
        {
            _devicePlayer?.Pause();
        }

        /// <summary>
        /// Replays the current question from StartsAt and sets it back to Attempting, e.g. after a
        /// failed answer while waiting; ignored while listening or correcting.
        /// </summary>
        public void Play()
        {
            if (_question == null)
            {
                return;
            }
            if ((State != TestState.IsTeaching) && (State != TestState.IsWaitingOnAnswer))
            {
                return;
            }
            State = TestState.IsTeaching;
            _question.Status = QuestionStatus.Attempting;
            _devicePlayer.Play(_question.StartsAt);
        }
        
        /// <summary>
        /// Takes the first NotSet question in list order, so graded ones are skipped, and plays
        /// from 300 ms past StartsAt: a StartsAt of 12 s plays from 12.3 s. Returns false with
        /// _question cleared when none remain.
        /// </summary>
        public bool NextQuestion()
        {
            State = TestState.IsTeaching;
            var question = Questions.FirstOrDefault(x => x.Status == QuestionStatus.NotSet);
            if (question == null)
            {
                _question = null;
                return false;
            }
            question.Status = QuestionStatus.Attempting;
            _question = question;
            _devicePlayer.Play(_question.StartsAt.Add(TimeSpan.FromMilliseconds(300)));
            return true;
        }

        /// <summary>
        /// Clears saved results and every status in memory but neither picks a question nor moves
        /// the player, so NextQuestion must follow.
        /// </summary>
        public void StartOver()
        {
            _testRepository.DeleteTranslations(_test.Id);
            foreach (var question in Questions)
            {
                question.Status = QuestionStatus.NotSet;
            }
        }
        
        /// <summary>
        /// While the player is stopped, only its buffering state is reported.
        /// </summary>
        public ExecuteResponse Execute()
        {
            if (!_devicePlayer.IsPlaying)
            {
                return new ExecuteResponse
                {
                    IsBuffering = _devicePlayer.IsBuffering
                };
            }
            if (_question == null)
            {
                return new ExecuteResponse
                {
                    IsBuffering = false
                };
            }
            var response = new ExecuteResponse();
            var currentTime = _devicePlayer.CurrentTime;
            if (_question.Status == QuestionStatus.Attempting)
            {
                // The 200 ms window makes the pause happen near the stop mark only. Example:
                // StopsAt 5.0 s pauses on a tick between 5.0 and 5.2 s; a first tick at 5.25 s
                // passes without pausing.
                if (_question.StopsAt <= currentTime)
                {
                    if (currentTime <= _question.StopsAt.Add(TimeSpan.FromMilliseconds(200)))
                    {
                        // A recording started before the stop mark keeps the listening state.
                        if (State != TestState.IsListeningToAnswer)
                        {
                            State = TestState.IsWaitingOnAnswer;
                        }
                        _devicePlayer.Pause();
                    }
                }
            }
            else if (_question.Status == QuestionStatus.Failed)
            {
                // A failed question plays on through its correction; within 200 ms after EndsAt
                // the next question starts, and EndOfTest is set when none is left. A Passed
                // question matches neither branch, so the caller moves on with NextQuestion.
                if (_question.EndsAt <= currentTime)
                {
                    if (currentTime <= _question.EndsAt.Add(TimeSpan.FromMilliseconds(200)))
                    {
                        response.EndOfTest = !NextQuestion();
                    }
                }
            }
            response.IsBuffering = _devicePlayer.IsBuffering;
            return response;
        }

        /// <summary>
        /// Leaves the listening state before telling the recogniser to stop.
        /// </summary>
        public void EndRecording()
        {
            OnEndListening();
            _deviceSpeechRecognition.EndRecording();
        }

        /// <summary>
        /// Enters the state that Execute's pause keeps and OnEndListening clears, then starts
        /// recording with the given locale and prompt.
        /// </summary>
        public void OnListenToAnswer()
        {
            State = TestState.IsListeningToAnswer;
            _deviceSpeechRecognition.Record("en-US", "Habla en inglés");
        }

        void ISpeechRecognitionParent.OnSpeechRecognitionCompleted(string phrase)
        {
            OnEndListening();
            _speechRecognitionParent.OnSpeechRecognitionCompleted(phrase);
        }

        void ISpeechRecognitionParent.OnSpeechRecognitionError()
        {
            OnEndListening();
            _speechRecognitionParent.OnSpeechRecognitionError();
        }

        /// <summary>
        /// Back to waiting on the answer once the recogniser stops listening.
        /// </summary>
        private void OnEndListening()
        {
            if (State == TestState.IsListeningToAnswer)
            {
                State = TestState.IsWaitingOnAnswer;
            }
        }
        
        /// <summary>
        /// Compares the phrase with each accepted answer of the current question, first ignoring
        /// case and outer whitespace, then ignoring all spaces: "Ice cream " matches "icecream" on
        /// the second comparison. Without a match the status becomes Failed and the phrase is
        /// posted in the background. Either way a translation with the status is saved, and the
        /// result says whether it passed.
        /// </summary>
        public bool SubmitAnswer(string phrase)
        {
            if (_question == null)
            {
                return false;
            }
            var answers = _answers.Where(x => x.QuestionId == _question.Id);
            foreach (var answer in answers)
            {
                if (phrase.ToLower().Trim() == answer.Text.ToLower().Trim())
                {
                    _question.Status = QuestionStatus.Passed;
                    break;
                }
                if (phrase.Replace(" ", string.Empty).ToLower().Trim() == answer.Text.Replace(" ", string.Empty).ToLower().Trim())
                {
                    _question.Status = QuestionStatus.Passed;
                    break;
                }
            }
            if (_question.Status != QuestionStatus.Passed)
            {
                _question.Status = QuestionStatus.Failed;
                PostWrongAnswer(phrase);
            }
            var translation = new Translation
            {
                TestId = _test.Id,
                QuestionId = _question.Id,
                Status = _question.Status
            };
            _testRepository.Save(translation);
            return _question.Status == QuestionStatus.Passed;
        }
        
        private void PostWrongAnswer(string answer)
        {
            // The question answered is kept now, as _question may be a later one (or none) when
            // the thread runs.
            var question = _question;
            // A separate thread lets SubmitAnswer return at once; the async lambda runs as async
            // void, so its own catch is what reports a failure, through Crashes.TrackError with
            // the question id and text.
            var thread = new Thread(async () =>
            {
                try
                {
                    var wrong = new Wrong
                    {
                        QuestionId = question.Id,
                        Text = answer
                    };
                    await _testsServer.PostWrong(wrong);
                }
                catch (Exception ex)
                {
                    var properties = new Dictionary<string, string>();
                    if (question != null)
                    {
                        properties.Add("QuestionID", question.Id.ToString());
                        properties.Add("Text", answer);
                    }
                    else
                    {
                        properties.Add("QuestionIsNull", "true");
                    }
                    Crashes.TrackError(ex, properties);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Plays from StopsAt, the part after the answer pause; with a Failed status, Execute then
        /// advances at EndsAt.
        /// </summary>
        public void PlayCorrectAnswer()
        {
            State = TestState.IsCorrectingStudent;
            _devicePlayer.Play(_question.StopsAt);
        }
        
        public void PlayWrong()
        {
            _soundPlayer.PlayWrong();
        }

        public void PlayRight()
        {
            _soundPlayer.PlayRight();
        }
    }
}
