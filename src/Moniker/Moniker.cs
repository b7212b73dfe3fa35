using System;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using Zaldaren.Storyline.Forms;

namespace Zaldaren.Storyline.Internal.Moniker;

public sealed class StorylineMonikerRequest(Uri? result)
{
    public Uri? Result { get; } = result;

    /// <summary>
    /// Arguments that are not absolute URIs become null and are skipped. Uri lowercases the scheme,
    /// so STORYLINE: also matches. Result is null when no argument matches.
    /// </summary>
    public static StorylineMonikerRequest Parse(string[] args) => new(args.Select(arg => Uri.TryCreate(arg, UriKind.Absolute, out var uri) ? uri : null).FirstOrDefault(uri => uri?.Scheme == "storyline"));
}

public enum StorylineLinkTiming { Startup, AfterSplash }

public interface IStorylineLinkAction
{
    StorylineLinkTiming Timing { get; }
    void Run();
}

public interface IStorylineLinkFollowUpAction : IStorylineLinkAction { void RunFollowUp(); }

public interface IStorylineLinkDispatcher { IStorylineLinkAction? Dispatch(StorylineMonikerRequest request); }

public sealed class StorylineLinkDispatcher(exMainForm mainForm) : IStorylineLinkDispatcher
{
    public IStorylineLinkAction? Dispatch(StorylineMonikerRequest request)
    {
        // Callers must pass a request whose Result is set, because a null Result throws at the
        // Host access.
        var link = request.Result!;
        if (link.Host != "open")
            return new UnsupportedLinkAction(link);
        var file = HttpUtility.ParseQueryString(link.Query)["file"];
        // The file value arrives URL-decoded. An open link without a file parameter gives null.
        return file == null ? null : new OpenProjectLinkAction(mainForm, file);
    }
}

public sealed class OpenProjectLinkAction(exMainForm mainForm, string file) : IStorylineLinkFollowUpAction
{
    public StorylineLinkTiming Timing => StorylineLinkTiming.Startup;

    public void Run() => mainForm.OpenCommandLineFile(file);

    public void RunFollowUp() => mainForm.Activate();
}

public sealed class UnsupportedLinkAction(Uri link) : IStorylineLinkAction
{
    public StorylineLinkTiming Timing => StorylineLinkTiming.AfterSplash;

    public void Run() => MessageBox.Show($"This version of Storyline can't open {link}.", "Storyline");
}

public sealed class StorylineLinkFollowUpScheduler(IStorylineLinkFollowUpAction action, Action<Action> post)
{
    private int done;

    public void Run()
    {
        action.Run();
        Done(1);
    }

    public void OnShown() => Done(2);

    private void Done(int step)
    {
        // Bit 1 marks the open and bit 2 marks Shown, and they may arrive in either order. The
        // follow-up is posted once, when the bits first reach 3. With OnShown first, the post
        // happens during Run.
        if (done != 3 && (done |= step) == 3)
            post(action.RunFollowUp);
    }
}
