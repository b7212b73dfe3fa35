/*
 * Defines the main window and a startup disk check. The form runs StartupAction during OnLoad and
 * then closes the splash. Opening a command-line file only retitles the window after checking that
 * the file exists. The disk check compares free space on the logs drive with a configurable limit.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Zaldaren.Diagnostics;
using Zaldaren.Windows.Forms;

namespace Zaldaren.Storyline.Forms;

public class exMainForm : Form
{
    public exMainForm()
    {
        Text = "Storyline";
        Size = new Size(1024, 700);
    }

    public Action? StartupAction { get; set; }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // This runs before Splash.Close, so the splash stays visible during startup work.
        StartupAction?.Invoke();
        Splash.Close();
    }

    public void OpenCommandLineFile(string path)
    {
        if (File.Exists(path))
            Text = Path.GetFileNameWithoutExtension(path) + " - Storyline";
        else
            MessageBox.Show($"Storyline can't find {path}.", "Storyline");
    }
}

public sealed class LowDiskSpaceStartupWarning(ILogsDirectory logs)
{
    /// <summary>Warns when the logs drive has fewer free megabytes than the setting LowDiskSpaceMegabytes (1024 when unset).</summary>
    public void WarnIfLow()
    {
        // Integer division truncates: 1,610,612,736 free bytes give 1536 MB. A limit that does not
        // parse as a long also falls back to 1024.
        var freeMegabytes = new DriveInfo(logs.Path).AvailableFreeSpace / (1024 * 1024);
        if (freeMegabytes < (long.TryParse(ConfigurationManager.AppSettings["LowDiskSpaceMegabytes"], out var limit) ? limit : 1024))
            MessageBox.Show($"Only {freeMegabytes} MB are free on this disk. Projects may not save.", "Storyline");
    }
}
