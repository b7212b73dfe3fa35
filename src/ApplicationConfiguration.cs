/*
 * Sets process-wide Windows Forms defaults: visual styles, GDI+ compatible text rendering off, no
 * DPI awareness, and 8.25-point Microsoft Sans Serif as the default font.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Zaldaren.Storyline;

internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.SetHighDpiMode(HighDpiMode.DpiUnaware);
        Application.SetDefaultFont(new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point));
    }
}
