// Stand-in for the phone and its Android platform head, not a defect: the console program that
// starts the app on the phone host and reads one command a line from standard input (see
// Screen.cs). "--tablet" plays a tablet instead of a phone.

using System;
using System.Linq;

namespace PhoneHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            using (var host = Host.Start(args.Contains("--tablet"), Console.Out))
            {
                string line;
                while (Host.Current == host && (line = Console.ReadLine()) != null)
                {
                    host.Execute(line);
                }
            }
            return 0;
        }
    }
}
