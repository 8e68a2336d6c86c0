// Stand-in for the OneSignal push service: it records the init settings and, on registration,
// prints the app id it registered. No notification is ever received here.
using System;
using System.Collections.Generic;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        public string AppId { get; private set; }
        public Dictionary<string, bool> InitSettings { get; private set; } = new Dictionary<string, bool>();
        public OSInFocusDisplayOption InFocusDisplayOption { get; private set; }

        public Builder StartInit(string appId)
        {
            return new Builder(this, appId);
        }

        /// <summary>
        /// Only prints here; the OneSignal SDK registers the device for push with the platform.
        /// </summary>
        public void RegisterForPushNotifications()
        {
            Console.WriteLine($"[push] registered {AppId}");
        }

        public class Builder
        {
            readonly OneSignal _oneSignal;
            readonly string _appId;
            Dictionary<string, bool> _settings = new Dictionary<string, bool>();
            OSInFocusDisplayOption _displayOption = OSInFocusDisplayOption.InAppAlert;

            internal Builder(OneSignal oneSignal, string appId)
            {
                _oneSignal = oneSignal;
                _appId = appId;
            }

            public Builder Settings(Dictionary<string, bool> settings)
            {
                _settings = new Dictionary<string, bool>(settings);
                return this;
            }

            public Builder InFocusDisplaying(OSInFocusDisplayOption displayOption)
            {
                _displayOption = displayOption;
                return this;
            }

            /// <summary>
            /// Here EndInit only stores the values; the OneSignal SDK starts itself at this call.
            /// </summary>
            public void EndInit()
            {
                _oneSignal.AppId = _appId;
                _oneSignal.InitSettings = _settings;
                _oneSignal.InFocusDisplayOption = _displayOption;
            }
        }
    }
}
