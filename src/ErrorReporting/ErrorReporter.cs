/*
 * Reports exceptions in two ways. ErrorReporter posts the exception text and its Data entries to
 * ServiceUrl without telling the user. InterimErrorReporter hooks the process-wide
 * unhandled-exception events to log a fatal entry and show a message box, and hands back the
 * delegates it subscribed so RemoveHandlers can remove exactly those.
 */
using Serilog;
using Serilog.Core;
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Zaldaren.ErrorReporting;

public interface IErrorReporter { Task SendSilentlyAsync(Exception exception); }

/// <summary>Posts reports to the setting ServiceUrl's <c>reports</c>.</summary>
public sealed class ErrorReporter(ILogger logger) : IErrorReporter
{
    public async Task SendSilentlyAsync(Exception exception)
    {
        // Each Data pair becomes its own line. For example, Data["File"] = "a.story" appends
        // "\nFile: a.story" after the exception's ToString text.
        var report = exception + string.Concat(exception.Data.Cast<DictionaryEntry>().Select(entry => $"\n{entry.Key}: {entry.Value}"));
        // Only HttpRequestException is caught. EnsureSuccessStatusCode raises it for a non-success
        // status, so a rejected report is only logged.
        try
        {
            using var client = new HttpClient();
            (await client.PostAsync(ConfigurationManager.AppSettings["ServiceUrl"] + "reports", new StringContent(report)).ConfigureAwait(false)).EnsureSuccessStatusCode();
        }
        catch (HttpRequestException ex)
        {
            logger.Warning(ex, "The error report could not be sent");
        }
    }
}

public static class InterimErrorReporter
{
    public static void AttachHandlers(string loggerName, out UnhandledExceptionEventHandler handleException, out ThreadExceptionEventHandler handleThreadException)
    {
        void Report(Exception exception)
        {
            Log.ForContext(Constants.SourceContextPropertyName, loggerName).Fatal(exception, "Unhandled exception");
            MessageBox.Show(exception.Message, "Storyline");
        }
        // The out parameters receive the subscribed lambdas. A newly written lambda would not
        // match them, so it could not unsubscribe them.
        AppDomain.CurrentDomain.UnhandledException += handleException = (_, e) => Report((Exception)e.ExceptionObject);
        Application.ThreadException += handleThreadException = (_, e) => Report(e.Exception);
    }

    public static void RemoveHandlers(UnhandledExceptionEventHandler handleException, ThreadExceptionEventHandler handleThreadException)
    {
        AppDomain.CurrentDomain.UnhandledException -= handleException;
        Application.ThreadException -= handleThreadException;
    }
}
