/*
 * Watches for a stuck UI thread. Every 10 seconds a timer callback posts a heartbeat to the UI
 * thread. If the previous heartbeat is still unprocessed, it sends a silent TimeoutException
 * report, and it repeats that report on every tick while the hang lasts.
 */
using Microsoft.VisualStudio.Threading;
using System;
using System.Threading;
using Zaldaren.ErrorReporting;

namespace Zaldaren.Diagnostics;

/// <summary>Every 10 s, reports a hang when the UI thread has not answered the previous heartbeat.</summary>
public sealed class WatchdogOrchestrator : IDisposable
{
    /// <summary>
    /// The context posts to the thread that constructs it, so the watchdog must be created on the
    /// UI thread.
    /// </summary>
    private readonly SynchronizationContext uiThread = new System.Windows.Forms.WindowsFormsSynchronizationContext();
    private readonly Timer timer;
    private volatile bool heartbeatPending;

    public WatchdogOrchestrator(IErrorReporter errorReporter) => timer = new Timer(_ =>
    {
        if (heartbeatPending)
            errorReporter.SendSilentlyAsync(new TimeoutException("The UI thread is not responding")).Forget();
        heartbeatPending = true;
        uiThread.Post(_ => heartbeatPending = false, null);
    }, null, 10_000, 10_000);

    public void Dispose() => timer.Dispose();
}
