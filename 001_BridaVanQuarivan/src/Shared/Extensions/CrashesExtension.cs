using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace BridaVan.Quarivan.Shared.Extensions
{
    public static class CrashesExtension
    {
        /// <summary>
        /// Reports the error with one property: the value as JSON under the key.
        /// </summary>
        public static void TrackError(this Exception exception, string key, object value)
        {
            Crashes.TrackError(exception, new Dictionary<string, string>
            {
                { key, JsonConvert.SerializeObject(value) }
            });
        }
    }
}
