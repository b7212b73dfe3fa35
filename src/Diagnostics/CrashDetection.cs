/*
 * Detects an unclean previous exit with a marker file. TryDetect reports a crash if the marker is
 * still present and then recreates it. Dispose deletes it, so only a session that ends without
 * Dispose leaves the marker behind.
 */
using Microsoft.VisualStudio.Threading;
using Serilog;
using System;
using System.IO;
using Zaldaren.ErrorReporting;

namespace Zaldaren.Diagnostics;

/// <summary>The marker file Storyline.running stands in the logs directory while Storyline runs.</summary>
public sealed class CrashDetection(ILogsDirectory logs, IErrorReporter errorReporter, ILogger logger) : IDisposable
{
    private readonly string marker = Path.Combine(logs.Path, "Storyline.running");

    public void TryDetect()
    {
        if (File.Exists(marker))
        {
            logger.Warning("The last session of Storyline ended unexpectedly");
            errorReporter.SendSilentlyAsync(new InvalidOperationException("The last session of Storyline ended unexpectedly")).Forget();
        }
        File.WriteAllText(marker, "");
    }

    public void Dispose() => File.Delete(marker);
}
