// Stand-in for the phone's OS and the Xamarin.Forms Android platform (Forms.Init), not a defect:
// the main thread with its queue and timers, the animation ticker, the device and screen, a rough
// text measure instead of native views, the system resources and the isolated storage.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    /// <summary>
    /// The main (UI) thread: one thread running queued work and due timers in turn, and the
    /// SynchronizationContext that brings awaits back onto it.
    /// </summary>
    sealed class MainLoop : SynchronizationContext
    {
        readonly object _gate = new object();
        readonly Queue<Action> _work = new Queue<Action>();
        readonly List<(long Due, Action Act)> _timers = new List<(long, Action)>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly Action<Exception> _crash;
        readonly Action _afterEach;
        readonly Thread _thread;
        bool _stopped;

        public MainLoop(Action<Exception> crash, Action afterEach)
        {
            _crash = crash;
            _afterEach = afterEach;
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public void Post(Action action) => Locked(() => _work.Enqueue(action));

        public void After(TimeSpan delay, Action action) =>
            Locked(() => _timers.Add((_clock.ElapsedMilliseconds + (long)Math.Max(0, delay.TotalMilliseconds), action)));

        public void Stop() => Locked(() => _stopped = true);

        void Locked(Action change)
        {
            lock (_gate)
            {
                change();
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>Runs the action on the main thread and waits for it; its exception is rethrown.</summary>
        public void Invoke(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action next = null;
                lock (_gate)
                {
                    while (next == null)
                    {
                        if (_stopped) return;
                        var now = _clock.ElapsedMilliseconds;
                        var timer = -1;
                        for (var i = 0; i < _timers.Count; i++) if (timer < 0 || _timers[i].Due < _timers[timer].Due) timer = i;
                        if (timer >= 0 && _timers[timer].Due <= now)
                        {
                            next = _timers[timer].Act;
                            _timers.RemoveAt(timer);
                        }
                        else if (_work.Count > 0) next = _work.Dequeue();
                        else Monitor.Wait(_gate, timer < 0 ? -1 : (int)(_timers[timer].Due - now));
                    }
                }
                try { next(); }
                catch (Exception e) { _crash(e); }
                try { _afterEach(); }
                catch (Exception e) { _crash(e); }
            }
        }
    }

    /// <summary>The display's frames: animation ticks every 16 ms on the main thread while enabled.</summary>
    sealed class LoopTicker : Ticker
    {
        readonly MainLoop _loop;
        int _generation;

        public LoopTicker(MainLoop loop) { _loop = loop; }

        protected override void EnableTimer() => Frame(++_generation);

        protected override void DisableTimer() => _generation++;

        void Frame(int generation) => _loop.After(TimeSpan.FromMilliseconds(16), () =>
        {
            if (generation != _generation) return;
            SendSignals(-1);
            Frame(generation);
        });
    }

    /// <summary>An Android phone of 1080 x 1920 pixels or, with --tablet, a tablet of 1600 x 2560.</summary>
    sealed class PhoneInfo : DeviceInfo
    {
        readonly bool _tablet;

        public PhoneInfo(bool tablet) { _tablet = tablet; CurrentOrientation = DeviceOrientation.Portrait; }

        public override Size PixelScreenSize => _tablet ? new Size(1600, 2560) : new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => _tablet ? 2 : 2.625;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Gives an empty dictionary, unlike the Android platform, whose provider fills it with the
        /// Device.Styles entries (TitleStyle, SubtitleStyle, BodyStyle and the rest). Dynamic
        /// lookups of those style keys therefore find nothing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The app's isolated storage (UriImageSource's image cache): a folder in the temp directory.</summary>
    sealed class Store : IIsolatedStorageFile
    {
        /// <summary>
        /// Files go under one fixed folder in the temp directory, shared by every run of this
        /// program, unlike Android's private storage for each app.
        /// </summary>
        static string Full(string path) => Path.Combine(Path.GetTempPath(), "quarivan-phone-store", path.TrimStart('/'));

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>Device.PlatformServices as the Android platform fills it.</summary>
    sealed class PhonePlatform : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        readonly Host _host;

        public PhonePlatform(Host host) { _host = host; }

        public bool IsInvokeRequired => !_host.Loop.IsCurrent;

        /// <summary>
        /// This is always Light, where the Android platform reports Dark while the device is in
        /// night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _host.Loop.Post(action);

        public Ticker CreateTicker() => new LoopTicker(_host.Loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create()) return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's sizes for Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => new[] { 14d, 10, 14, 17, 22, 14, 96, 24, 16, 12 }[(int)size];

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new Store();

        /// <summary>
        /// This only prints the address; the Android platform starts an activity that opens the
        /// URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => _host.Print("[open] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            _host.Loop.After(interval, () => { if (callback()) StartTimer(interval, callback); });

        public void QuitApplication() => _host.Print("[host] the app quit");

        /// <summary>
        /// Text is 0.55 em a character and 1.25 em a line, wrapped at the width constraint; entries
        /// and buttons are at least 45 high, sliders and indicators 40 square.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // This is a rough estimate from character counts, not the native measure the Android
            // renderers take, so layouts can differ from a real phone. For example, a Button
            // showing 10 characters at font size 14 with no width limit is 10 × 14 × 0.55 = 77
            // wide and max(45, 14 × 1.25) = 45 high.
            var (text, em) = view is Label l ? (l.FormattedText?.ToString() ?? l.Text, l.FontSize)
                : view is Button b ? (b.Text, b.FontSize)
                : view is Entry e ? (string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text, e.FontSize)
                : view is Editor ed ? (ed.Text, ed.FontSize) : (null, 0d);
            if (!(em > 0)) return new SizeRequest(view is Slider || view is ActivityIndicator || view is ProgressBar ? new Size(40, 40) : Size.Zero);
            var lines = (text ?? "").Split('\n').Select(line => line.Length * em * 0.55).ToList();
            var wraps = !double.IsInfinity(widthConstraint) && widthConstraint > 0;
            var width = wraps ? Math.Min(lines.Max(), widthConstraint) : lines.Max();
            var rows = lines.Sum(w => wraps ? Math.Max(1, Math.Ceiling(w / widthConstraint)) : 1);
            var height = Math.Max(view is Label ? 0 : 45, rows * em * 1.25);
            return new SizeRequest(new Size(width, height), new Size(Math.Min(width, em * 2), em * 1.25));
        }
    }
}
