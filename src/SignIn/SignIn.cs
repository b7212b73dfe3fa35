/*
 * Routes sign-in callback URLs to one running Storyline over a named pipe. The listening instance
 * serves the pipe on a background thread and replies OK or FAILED. Another process probes whether
 * the pipe answers and forwards its callback line. StartupCallbackQueue is a thread-safe queue of
 * callback URLs.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Zaldaren.Storyline.Internal.SignIn;

public static class OidcData
{
    /// <summary>
    /// The prefix match ignores case. Nothing after the ? is checked here.
    /// </summary>
    public static bool IsAllowedCallbackArgument(string argument) => argument.StartsWith("zaldaren://storyline/signin-callback?", StringComparison.OrdinalIgnoreCase);
}

public static class StartupCallbackQueue
{
    private static readonly ConcurrentQueue<string> callbacks = new();

    public static void Enqueue(string callbackUrl) => callbacks.Enqueue(callbackUrl);

    public static string? TryDequeue() => callbacks.TryDequeue(out var callbackUrl) ? callbackUrl : null;
}

public sealed class StorylineCallbackMessageWindow(StorylineSignInLauncher launcher)
{
    public void StartListening() => new Thread(() =>
    {
        // The server allows the default single pipe instance and serves one client at a time,
        // disconnecting after each line.
        using var server = new NamedPipeServerStream(StorylineInstances.PipeName);
        var reader = new StreamReader(server);
        var writer = new StreamWriter(server);
        while (true)
        {
            server.WaitForConnection();
            var line = reader.ReadLine();
            // A line that fails the prefix check gets no reply. After the disconnect, the client's
            // ReadLine returns null.
            if (line != null && OidcData.IsAllowedCallbackArgument(line))
            {
                writer.WriteLine(launcher.TryResumeFromCallbackUrl(line) ? "OK" : "FAILED");
                writer.Flush();
            }
            server.Disconnect();
        }
    }) { IsBackground = true }.Start();
}

public static class StorylineInstances
{
    internal const string PipeName = "Zaldaren.Storyline.SignIn";

    public static bool IsAnotherStorylineInstanceRunning(bool wait)
    {
        using var client = new NamedPipeClientStream(PipeName);
        try
        {
            // A probe that connects and closes without writing makes the server read a null line
            // and disconnect, which frees the pipe for the next client.
            client.Connect(wait ? 1000 : 100);
            return true;
        }
        catch (TimeoutException)
        {
            return false;
        }
    }
}

public static class StorylineOidcCallbackForwarder
{
    public static bool TryForward(string callbackUrl, Func<bool> isAnotherInstanceRunning)
    {
        if (!isAnotherInstanceRunning())
            return false;
        try
        {
            using var client = new NamedPipeClientStream(StorylineInstances.PipeName);
            client.Connect(1000);
            new StreamWriter(client) { AutoFlush = true }.WriteLine(callbackUrl);
            // Succeeds only when the listener replies OK, meaning the running instance accepted
            // the callback.
            return new StreamReader(client).ReadLine() == "OK";
        }
        catch (Exception ex) when (ex is IOException or TimeoutException)
        {
            return false;
        }
    }
}
