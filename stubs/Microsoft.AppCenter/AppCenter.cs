// Stand-in for the Microsoft App Center SDK (Microsoft.AppCenter.Crashes and
// Microsoft.AppCenter.Analytics). There is no App Center service here: each error or event the app
// reports is written as one line to standard error.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    static class ReportLine
    {
        public static void Write(string line)
        {
            Console.Error.WriteLine(line.Replace("\r", " ").Replace("\n", " "));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var line = $"[crash report] {exception?.GetType().FullName}: {exception?.Message}";
            if (properties != null && properties.Count > 0)
                line += " {" + string.Join(", ", properties.Select(x => $"{x.Key}={x.Value}")) + "}";
            ReportLine.Write(line);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name)
        {
            ReportLine.Write($"[event] {name}");
        }
    }
}
