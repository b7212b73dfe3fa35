/*
 * Reads boolean feature switches from appSettings: each Feature looks up the key Feature.NAME and
 * falls back to its default when the value is missing or does not parse as a bool.
 */
using System.Configuration;

namespace Zaldaren.Configuration;

public sealed class Feature(string name)
{
    /// <summary>The setting <c>Feature.NAME</c> parsed as bool, else <paramref name="defaultValue"/>.</summary>
    public bool IsAvailable(bool defaultValue = true) => Setting("Feature." + name, defaultValue);

    /// <summary>
    /// A missing key gives null, which TryParse rejects. Parsing ignores case and surrounding
    /// spaces, so " TRUE " counts as true.
    /// </summary>
    internal static bool Setting(string key, bool defaultValue) => bool.TryParse(ConfigurationManager.AppSettings[key], out var value) ? value : defaultValue;
}

public static class Features
{
    public static readonly Feature StorylineSignIn = new(nameof(StorylineSignIn)), DebugPreview = new(nameof(DebugPreview)),
        InAppUpdatesInStoryline = new(nameof(InAppUpdatesInStoryline)), StorylineUrlMoniker = new(nameof(StorylineUrlMoniker));
}
