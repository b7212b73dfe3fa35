/*
 * Tests startup and link handling. One test launches Storyline.exe under mono with a temporary
 * HOME and watches its log. One checks that helper-process arguments make Program.Main return. One
 * walks link dispatch and follow-up scheduling. One runs the sign-in pipe in-process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zaldaren.Storyline;
using Zaldaren.Storyline.Forms;
using Zaldaren.Storyline.Internal.Moniker;
using Zaldaren.Storyline.Internal.SignIn;

public class ProgramTests
{
    [Fact]
    public void StartLoadsTheHostAndKeepsRunning()
    {
        var home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Storyline.exe")}\"") { UseShellExecute = false };
        start.EnvironmentVariables["HOME"] = home;
        start.EnvironmentVariables["STORYLINE_INTEGRATION_TEST"] = "1";
        using var storyline = Process.Start(start);
        var log = Path.Combine(home, ".local/share/Zaldaren/Storyline/Logs/Storyline.log");
        var text = "";
        // Polls every 500 ms for up to 60 tries, about 30 seconds, until "Loading Host" appears.
        // FileShare.ReadWrite allows reading while Storyline keeps the log open.
        for (var tries = 0; tries < 60 && !text.Contains("Loading Host"); tries++)
        {
            Thread.Sleep(500);
            if (File.Exists(log))
                text = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd();
        }
        // The extra second checks that the process stays up after loading instead of exiting right
        // after that line.
        Thread.Sleep(1000);
        var running = !storyline.HasExited;
        if (running)
            storyline.Kill();
        Assert.Contains("Application Channel PRODUCTION", text);
        Assert.Contains("Loading Host", text);
        Assert.True(running);
    }

    [Theory]
    [InlineData("--type=renderer")]
    [InlineData("--initialize-appdomain")]
    public void HelperProcessesReturnAtOnce(string argument) => Assert.True(Task.Run(() => Program.Main([argument])).Wait(10_000));

    [Fact]
    public void LinksOpenFilesOrWaitForTheSplash()
    {
        var file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, "My Course.story");
        File.WriteAllText(file, "");
        using var mainForm = new exMainForm();
        var dispatcher = new StorylineLinkDispatcher(mainForm);
        var open = Assert.IsAssignableFrom<IStorylineLinkFollowUpAction>(dispatcher.Dispatch(StorylineMonikerRequest.Parse(["storyline://open?file=" + Uri.EscapeDataString(file)])));
        Assert.Equal(StorylineLinkTiming.Startup, open.Timing);
        var posted = 0;
        var scheduler = new StorylineLinkFollowUpScheduler(open, _ => posted++);
        // OnShown alone posts nothing. Run completes the pair, so posted goes from 0 to 1.
        scheduler.OnShown();
        Assert.Equal(0, posted);
        scheduler.Run();
        Assert.Equal("My Course - Storyline", mainForm.Text);
        Assert.Equal(1, posted);
        Assert.Equal(StorylineLinkTiming.AfterSplash, dispatcher.Dispatch(StorylineMonikerRequest.Parse(["storyline://share"]))!.Timing);
        Assert.Null(dispatcher.Dispatch(StorylineMonikerRequest.Parse(["storyline://open"])));
    }

    [Fact]
    public void SignInCallbacksGoToTheRunningStoryline()
    {
        // Requires that no listener exists before this test starts its own, so a Storyline already
        // running on the machine fails this check.
        Assert.False(StorylineInstances.IsAnotherStorylineInstanceRunning(false));
        new StorylineCallbackMessageWindow(new StorylineSignInLauncher(Serilog.Log.Logger)).StartListening();
        Assert.True(StorylineInstances.IsAnotherStorylineInstanceRunning(true));
        // The callback passes the prefix check but has no code, so the stub launcher fails it, the
        // listener replies FAILED and TryForward returns false.
        Assert.False(StorylineOidcCallbackForwarder.TryForward("zaldaren://storyline/signin-callback?error=access_denied&state=s", () => StorylineInstances.IsAnotherStorylineInstanceRunning(true)));
    }
}
