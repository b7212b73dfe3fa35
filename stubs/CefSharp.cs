// Stand-in for CefSharp, the Chromium renderer (no registry here serves it): Initialize logs its settings.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CefSharp
{
    public interface IBrowserProcessHandler;

    public abstract class CefSettingsBase
    {
        public string? BrowserSubprocessPath { get; set; }
        public bool CommandLineArgsDisabled { get; set; }
        public string LogFile { get; set; } = "";
        public string? RootCachePath { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public static class Cef
    {
        /// <summary>
        /// Unlike CefSharp, which starts Chromium, this stub only appends the settings to LogFile
        /// and always returns true.
        /// </summary>
        public static bool Initialize(CefSettingsBase settings, bool performDependencyCheck, IBrowserProcessHandler? browserProcessHandler)
        {
            var switches = string.Join(" ", settings.CefCommandLineArgs.Select(pair => $"--{pair.Key}={pair.Value}"));
            File.AppendAllText(settings.LogFile, $"Cef.Initialize: subprocess {settings.BrowserSubprocessPath}, cache {settings.RootCachePath}, remote debugging port {settings.RemoteDebuggingPort}, command line args disabled {settings.CommandLineArgsDisabled}, switches {switches}\n");
            return true;
        }
    }
}

namespace CefSharp.BrowserSubprocess
{
    public static class SelfHost
    {
        public static int Main(string[] args) => args.Any(arg => arg.StartsWith("--type=")) ? 0 : -1;
    }
}
