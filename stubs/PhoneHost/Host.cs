// Stand-in for the phone and its Android platform head (the MainActivity project that is not in
// this repository), not a defect: it does what Forms.Init, LoadApplication and the phone's OS do, so
// that the real App runs in a console, and it shows the screen and takes the touches as text (see
// Screen.cs). Tests drive the same class in-process: Start, Execute, Log, Dispose.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BridaVan.Quarivan.Shared.Device;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    public sealed class Host : IDisposable
    {
        #region Fields

        readonly object _printLock = new object();
        readonly StringBuilder _log = new StringBuilder();
        readonly TextWriter _output;
        readonly TextWriter _console = Console.Out;
        Page _root, _shown;

        internal readonly MainLoop Loop;
        internal readonly Screen Screen;
        internal readonly List<object> Dialogs = new List<object>();
        internal SpeechRecognition Listener;

        #endregion

        #region Public API

        /// <summary>The running host; the platform services registered in DependencyService print through it.</summary>
        public static Host Current { get; private set; }

        public bool Tablet { get; }

        public Application App { get; private set; }

        /// <summary>Everything printed since the host started.</summary>
        public string Log { get { lock (_printLock) return _log.ToString(); } }

        static Host()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Current?.Print("[crash] " + e.ExceptionObject);
        }

        Host(bool tablet, TextWriter output)
        {
            Tablet = tablet;
            _output = output ?? TextWriter.Null;
            Screen = new Screen(this);
            Loop = new MainLoop(e => Print("[crash] " + e), Sync);
        }

        /// <summary>Starts the phone with the real app, as LoadApplication does, on a new main thread.</summary>
        public static Host Start(bool tablet, TextWriter output) => Start(tablet, output, () => new BridaVan.Quarivan.Client.App());

        public static Host Start(bool tablet, TextWriter output, Func<Application> createApp)
        {
            Current?.Dispose();
            if (string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("QUARIVAN_DATA")))
            {
                var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                Environment.SetEnvironmentVariable("QUARIVAN_DATA", Path.Combine(home, ".quarivan"));
            }
            var host = Current = new Host(tablet, output);
            Console.SetOut(new LineWriter(host.Print));
            host.Loop.Invoke(() => host.Boot(createApp));
            return host;
        }

        /// <summary>
        /// Runs one command line and returns what was printed meanwhile (it went to the output too).
        /// A command the host cannot carry out prints "? …"; an exception from the app "[crash] …".
        /// </summary>
        public string Execute(string commandLine)
        {
            int start;
            lock (_printLock) start = _log.Length;
            try
            {
                Screen.Run(commandLine ?? "");
            }
            catch (HostException e)
            {
                Print("? " + e.Message);
            }
            catch (Exception e)
            {
                Print("[crash] " + e);
            }
            lock (_printLock) return _log.ToString(start, _log.Length - start);
        }

        public void Dispose()
        {
            if (Current != this) return;
            Current = null;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            Loop.Stop();
            Console.SetOut(_console);
        }

        /// <summary>Writes one line to the output and the log, from any thread.</summary>
        public void Print(string line)
        {
            lock (_printLock)
            {
                _log.Append(line).Append('\n');
                _output.WriteLine(line);
                _output.Flush();
            }
        }

        #endregion

        #region Platform head

        void Boot(Func<Application> createApp)
        {
            var info = new PhoneInfo(Tablet);
            Device.PlatformServices = new PhonePlatform(this);
            Device.Info = info;
            Device.SetIdiom(Tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
            Device.SetFlags(new string[0]);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Ticker.SetDefault(new LoopTicker(Loop));
            MediaManager.CrossMediaManager.Reset();

            Xamarin.Essentials.DeviceInfo.Platform = Xamarin.Essentials.DevicePlatform.Android;
            Xamarin.Essentials.DeviceInfo.Idiom = Tablet ? Xamarin.Essentials.DeviceIdiom.Tablet : Xamarin.Essentials.DeviceIdiom.Phone;
            Xamarin.Essentials.DeviceDisplay.MainDisplayInfo = new Xamarin.Essentials.DisplayInfo(info.PixelScreenSize.Width, info.PixelScreenSize.Height);

            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<ISoundPlayer, SoundPlayer>();
            DependencyService.Register<ISecondaryAudioPlayer, SecondaryAudioPlayer>();
            DependencyService.Register<ISpeechRecognition, SpeechRecognition>();

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Open(args, "[alert] "));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Open(args, "[action sheet] "));

            App = createApp();
            Sync();
            App.SendStart();
        }

        void Open(object dialog, string kind) => Loop.Invoke(() =>
        {
            Dialogs.Add(dialog);
            Print(kind + Screen.DescribeDialog(dialog));
        });

        /// <summary>
        /// Runs after every piece of main-thread work, as the renderers react: a new root or top
        /// page is made platform-enabled, laid out on the screen and sent Appearing, and the page it
        /// replaces is sent Disappearing.
        /// </summary>
        void Sync()
        {
            var app = Application.Current;
            if (app == null || Current != this) return;
            if (app.MainPage != _root)
            {
                (_root as IPageController)?.SendDisappearing();
                _root = app.MainPage;
                _shown = null;
                if (_root == null) return;
                Enable(_root);
                _root.DescendantAdded += (s, e) => Enable(e.Element);
                Arrange(_root);
                ((IPageController)_root).SendAppearing();
            }
            var top = TopPage;
            if (top == _shown || top == null) return;
            if (_shown != null && _shown != _root) ((IPageController)_shown).SendDisappearing();
            _shown = top;
            Enable(top);
            Arrange(top);
            ((IPageController)top).SendAppearing();
            Print("[page] " + Screen.DescribePage(top));
        }

        /// <summary>The page on top: the last modal page, else the innermost current page.</summary>
        internal Page TopPage
        {
            get
            {
                var page = _root?.Navigation.ModalStack.LastOrDefault() ?? _root;
                while (page is IPageContainer<Page> container && container.CurrentPage != null) page = container.CurrentPage;
                return page;
            }
        }

        internal static void Enable(Element element)
        {
            if (element is VisualElement visual) visual.IsPlatformEnabled = true;
            foreach (var child in element.LogicalChildren) Enable(child);
        }

        void Arrange(Page page)
        {
            var size = Device.Info.ScaledScreenSize;
            try
            {
                page.Layout(new Rectangle(0, 0, size.Width, size.Height));
            }
            catch (Exception e)
            {
                Print("[host] layout failed: " + e.Message);
            }
        }

        /// <summary>Console.Out while the host runs: the stand-ins' prints become host lines.</summary>
        sealed class LineWriter : TextWriter
        {
            readonly Action<string> _print;
            readonly StringBuilder _line = new StringBuilder();

            public LineWriter(Action<string> print) { _print = print; }

            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                lock (_line)
                {
                    if (value != '\n') _line.Append(value);
                    else
                    {
                        _print(_line.ToString().TrimEnd('\r'));
                        _line.Clear();
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>A command the host cannot carry out (unknown element, bad value); printed as "? …".</summary>
    public sealed class HostException : Exception
    {
        public HostException(string message) : base(message) { }
    }
}
