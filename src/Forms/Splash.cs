/*
 * Keeps the current splash window in a static field. Show builds and paints a borderless, centred
 * form. Close closes it, clears the field and raises Closed. ThreadHelper exposes one shared
 * JoinableTaskFactory.
 */
using Microsoft.VisualStudio.Threading;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zaldaren.Windows.Forms;

public static class Splash
{
    private static Form? form;

    public static event Action? Closed;

    public static void Show()
    {
        form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.CenterScreen, Size = new Size(400, 200), ShowInTaskbar = false };
        form.Controls.Add(new Label { Text = "Storyline", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 24) });
        form.Show();
        // Refresh paints the form at once instead of waiting for a queued paint message.
        form.Refresh();
    }

    public static void Close()
    {
        form?.Close();
        form = null;
        // Closed is raised even when no splash was shown.
        Closed?.Invoke();
    }
}

public static class ThreadHelper
{
    public static JoinableTaskFactory JoinableTaskFactory { get; } = new(new JoinableTaskContext());
}
