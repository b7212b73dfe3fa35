/*
 * Sets up logging. LogsDirectory creates the per-user logs folder, ApplicationLog points the
 * global Serilog logger at NAME.log in that folder, and the trace listener forwards Trace output
 * to that logger. AssemblyEx lets a host override which assembly counts as the entry assembly.
 */
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Zaldaren.Diagnostics;

public interface ILogsDirectory { string Path { get; } }

public sealed class LogsDirectory : ILogsDirectory
{
    /// <summary>
    /// CreateDirectory also succeeds when the folder already exists and returns it either way.
    /// Under mono, LocalApplicationData lies beneath HOME/.local/share, which is the path the tests
    /// read.
    /// </summary>
    public string Path { get; } = Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zaldaren", "Storyline", "Logs")).FullName;
}

public static class Logging
{
    public static string GetCefLogFilePath(ILogsDirectory logs) => Path.Combine(logs.Path, "cef.log");
}

public static class Loggers
{
    public const string ErrorReporting = "ErrorReporting";
}

public sealed class ApplicationLog : IDisposable
{
    /// <summary>
    /// This replaces the static Log.Logger, so anything logged earlier went to the previous logger.
    /// Dispose flushes the new logger and closes it.
    /// </summary>
    public ApplicationLog(string name, ILogsDirectory logs) => Log.Logger = new LoggerConfiguration().WriteTo.File(Path.Combine(logs.Path, name + ".log")).CreateLogger();

    public void Dispose() => Log.CloseAndFlush();
}

public static class TraceConfiguration
{
    public static void Register() => Trace.Listeners.Add(new SerilogTraceListener());

    private sealed class SerilogTraceListener : TraceListener
    {
        public override void Write(string? message) => Log.Information("{Trace}", message);

        public override void WriteLine(string? message) => Log.Information("{Trace}", message);
    }
}

public static class AssemblyEx
{
    private static Assembly? entryAssembly;

    public static void SetEntryAssembly(Assembly assembly) => entryAssembly = assembly;

    /// <summary>
    /// Uses the runtime's entry assembly until SetEntryAssembly is called.
    /// </summary>
    public static Assembly GetEntryAssembly() => entryAssembly ?? Assembly.GetEntryAssembly();
}
