// Stand-in for the Zaldaren sign-in service's client: a callback URL with a code counts as signed in.
using Serilog;
using System;
using System.Web;

namespace Zaldaren.Storyline.Internal.SignIn;

public sealed class StorylineSignInLauncher(ILogger logger)
{
    public bool TryResumeFromCallbackUrl(string callbackUrl)
    {
        var signedIn = HttpUtility.ParseQueryString(new Uri(callbackUrl).Query)["code"] != null;
        if (signedIn)
            logger.Information("Signed in");
        else
            logger.Warning("Sign-in failed: {CallbackUrl} has no code", callbackUrl);
        return signedIn;
    }
}
