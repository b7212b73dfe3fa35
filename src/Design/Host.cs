/*
 * Keeps global rule and upgrader objects in settable static slots. Load optionally shows the
 * splash and reports whether application rules were assigned before it ran.
 */
using Zaldaren.Windows.Forms;

namespace Zaldaren.Design;

public abstract class ApplicationRules;

public abstract class UserInterfaceRules;

public abstract class LegacyAnimationUpgrader;

public static class Rules
{
    public static ApplicationRules? ApplicationRules { get; set; }
    public static UserInterfaceRules? UserInterfaceRules { get; set; }
}

public static class Workspace
{
    public static LegacyAnimationUpgrader? LegacyAnimationUpgrader { get; set; }
}

public static class Host
{
    public static bool Load(bool showSplash)
    {
        if (showSplash)
            Splash.Show();
        return Rules.ApplicationRules != null;
    }
}
