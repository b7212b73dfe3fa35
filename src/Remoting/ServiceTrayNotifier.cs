/*
 * Shows a tray icon for the life of the application and disposes it on ApplicationExit so it
 * leaves the tray.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Zaldaren.Storyline.Runtime.Remoting;

public sealed class ServiceTrayNotifier
{
    private readonly NotifyIcon icon = new() { Icon = SystemIcons.Application, Text = "Storyline", Visible = true };

    public ServiceTrayNotifier() => Application.ApplicationExit += (_, _) => icon.Dispose();
}
