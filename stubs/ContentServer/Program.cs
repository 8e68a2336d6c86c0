// Stand-in for the content API (API.md): an ASP.NET Core program bound by --urls, answering the
// app's Server classes from the data set in Data/ and serving its media under /media/.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace ContentServer
{
    public static class Program
    {
        #region Methods

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the server with a fresh store (registered as the ContentStore singleton); args take
        /// the usual host settings, such as --urls http://127.0.0.1:5080.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSingleton(ContentStore.Load());

            var app = builder.Build();
            var store = app.Services.GetRequiredService<ContentStore>();

            // The app builds some URLs with a trailing "/".
            app.Use((context, next) =>
            {
                var path = context.Request.Path.Value ?? "/";
                context.Request.Path = path.Length > 1 ? path.TrimEnd('/') : path;
                return next(context);
            });
            app.UseRouting();

            app.MapGet("/api/Curricula/{courseId:guid}/Chapters/isLiveOnly/{liveOnly:bool}", (Guid courseId, bool liveOnly) => Send(store.GetChapters(courseId, liveOnly), courseId));
            app.MapGet("/api/Reading/Chapters/{chapterId:guid}/version/{version:int}", (Guid chapterId) => Send(store.GetReading(chapterId), chapterId));
            app.MapGet("/api/Listening/Chapters/{chapterId:guid}/version/{version:int}", (Guid chapterId) => Send(store.GetListening(chapterId), chapterId));
            app.MapGet("/api/FlashCards/Chapters/{chapterId:guid}/version/{version:int}", (Guid chapterId) => Send(store.GetFlashCards(chapterId), chapterId));
            app.MapGet("/api/FlashCards/Chapters/{chapterId:guid}/Decks", (Guid chapterId) => Send(store.GetDecks(chapterId), chapterId));
            app.MapGet("/api/FlashCards/Decks/{deckId:guid}", (Guid deckId) => Send(store.GetDeck(deckId), deckId));
            app.MapGet("/api/Speaking/Chapters/{chapterId:guid}/version/{version:int}", (Guid chapterId) => Send(store.GetSpeaking(chapterId), chapterId));
            app.MapGet("/api/Speaking/Chapters/{chapterId:guid}/Lessons", (Guid chapterId) => Send(store.GetLessons(chapterId), chapterId));
            app.MapGet("/api/Speaking/Lessons/{lessonId:guid}/Lecture", (Guid lessonId) => Send(store.GetLecture(lessonId), lessonId));
            app.MapGet("/api/Speaking/Chapters/{chapterId:guid}/Tests", (Guid chapterId) => Send(store.GetTests(chapterId), chapterId));
            app.MapGet("/api/Speaking/Tests/{testId:guid}", (Guid testId) => Send(store.GetTest(testId), testId));

            app.MapPost("/api/Speaking/WrongAnswer", (HttpRequest request) =>
                Edit<Wrong>(request, wrong => store.PostWrong(wrong)));
            app.MapPost("/api/Management/Chapters/{chapterId:guid}/WordOverrides", (Guid chapterId, HttpRequest request) =>
                Edit<WordOverride>(request, span => store.AddOverride(chapterId, span.StartsAt, span.EndsAt)));
            app.MapPut("/api/Management/Words/{wordId:guid}", (Guid wordId, HttpRequest request) =>
                Edit<WordEdit>(request, edit => store.UpdateWord(wordId, edit.Target, edit.Native, edit.StartsAt, edit.EndsAt, edit.Index)));
            app.MapPut("/api/Management/Illustrations/{id:guid}/{platform:regex(^(Phone|Tablet|Windows|Mac)$)}", (Guid id, string platform, HttpRequest request) =>
                Edit<IllustrationEdit>(request, edit => store.UpdateIllustration(id, platform, edit.Index, edit.Placement, edit.Width, edit.Height)));

            app.MapGet("/media/{*path}", (string path) =>
            {
                var bytes = path == null ? null : store.GetMedia(path);
                return bytes == null
                    ? NotFound(path)
                    : Results.Bytes(bytes, path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "audio/wav", enableRangeProcessing: true);
            });

            app.MapFallback(context =>
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return context.Response.WriteAsync($"Not found: {context.Request.Method} {context.Request.Path}");
            });

            return app;
        }

        /// <summary>
        /// Starts a server for the tests on a free loopback port (or the given url), logging only
        /// warnings and errors.
        /// </summary>
        public static async Task<RunningServer> StartAsync(string url = "http://127.0.0.1:0")
        {
            var app = Build(new[] { "--urls", url, "--Logging:LogLevel:Default", "Warning" });
            await app.StartAsync();
            return new RunningServer(app, app.Urls.First(), app.Services.GetRequiredService<ContentStore>());
        }

        private static IResult Send(string json, Guid id)
        {
            return json == null ? NotFound(id.ToString()) : Results.Text(json, "application/json");
        }

        private static IResult NotFound(string what)
        {
            return Results.Text($"Not found: {what}", "text/plain", statusCode: StatusCodes.Status404NotFound);
        }

        /// <summary>
        /// Reads the JSON body and answers {Error}: null when the edit was applied.
        /// </summary>
        private static async Task<IResult> Edit<T>(HttpRequest request, Func<T, string> apply) where T : class
        {
            string error;
            try
            {
                var body = JsonConvert.DeserializeObject<T>(await new StreamReader(request.Body).ReadToEndAsync());
                error = body == null ? "The body is empty" : apply(body);
            }
            catch (JsonException exception)
            {
                error = exception.Message;
            }

            return Results.Text(JsonConvert.SerializeObject(new { Error = error }), "application/json");
        }

        #endregion Methods
    }

    /// <summary>
    /// A server started by StartAsync: its base url (http://127.0.0.1:port) and its store.
    /// </summary>
    public sealed record RunningServer(WebApplication App, string Url, ContentStore Store) : IAsyncDisposable
    {
        public async ValueTask DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }

    /// <summary>
    /// The body of PUT /api/Management/Words/{id}: the values as typed.
    /// </summary>
    public class WordEdit
    {
        public string Target { get; set; }
        public string Native { get; set; }
        public string StartsAt { get; set; }
        public string EndsAt { get; set; }
        public string Index { get; set; }
    }

    /// <summary>
    /// The body of PUT /api/Management/Illustrations/{id}/{platform}.
    /// </summary>
    public class IllustrationEdit
    {
        public string Index { get; set; }
        public string Placement { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
    }
}
