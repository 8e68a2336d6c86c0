// Stand-in for the Xamarin.Essentials package (the phone's OS services). The package's netstandard
// build throws on every device call, so this assembly takes its place with the members the app
// calls: the app data folder comes from QUARIVAN_DATA, a share is printed to standard output, and
// the microphone and speech permissions are Unknown until they are asked for, as on a new phone,
// and then granted.
// For the phone host: DeviceInfo.Platform, DeviceInfo.Idiom and DeviceDisplay.MainDisplayInfo are
// settable, so the host says which device it plays (Android; a phone, or a tablet with --tablet).

using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// The folder named by QUARIVAN_DATA, created when it is missing. Without the setting it is
        /// a Quarivan folder in the user's local application data.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("QUARIVAN_DATA");
                if (string.IsNullOrWhiteSpace(path))
                {
                    var home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    path = Path.Combine(home, "Quarivan");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public enum DevicePlatform
    {
        Android,
        iOS,
        macOS,
        UWP
    }

    public enum DeviceIdiom
    {
        Phone,
        Tablet
    }

    /// <summary>
    /// What the device is. The phone host sets both; they start as an Android phone.
    /// </summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Android;

        public static DeviceIdiom Idiom { get; set; } = DeviceIdiom.Phone;
    }

    /// <summary>
    /// The screen size in physical pixels.
    /// </summary>
    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }

        /// <summary>
        /// The phone host may set the screen of the device it plays; it starts as a 1080 x 1920
        /// phone screen.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920);
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Uri { get; set; }
    }

    public static class Share
    {
        /// <summary>
        /// The share sheet is the console here: the title and the link are printed.
        /// </summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[share] {request.Title} {request.Uri}");
            return Task.CompletedTask;
        }
    }

    public enum AppTheme
    {
        Unspecified,
        Light,
        Dark
    }

    public static class AppInfo
    {
        public static AppTheme RequestedTheme => AppTheme.Light;
    }

    public enum PermissionStatus
    {
        Unknown,
        Granted
    }

    /// <summary>
    /// A permission is Unknown until it is requested; the learner then always grants it.
    /// </summary>
    public static class Permissions
    {
        static readonly ConcurrentDictionary<Type, PermissionStatus> _granted = new ConcurrentDictionary<Type, PermissionStatus>();

        public abstract class BasePermission
        {
        }

        public class Microphone : BasePermission
        {
        }

        public class Speech : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            _granted.TryGetValue(typeof(TPermission), out var status);
            return Task.FromResult(status);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            _granted[typeof(TPermission)] = PermissionStatus.Granted;
            return Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>
        /// Forgets every grant, as on a new phone (for the host and the tests).
        /// </summary>
        public static void Reset()
        {
            _granted.Clear();
        }
    }
}
