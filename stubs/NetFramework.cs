// Stand-in for newer .NET members that net48 lacks; net48's defaults already match what they set.
using System.Drawing;
using System.Net;
using System.Net.Http;

namespace System.Windows.Forms;

public enum HighDpiMode { DpiUnaware }

public static class NetFrameworkExtensions
{
    extension(Application)
    {
        public static bool SetHighDpiMode(HighDpiMode highDpiMode) => true;

        public static void SetDefaultFont(Font font) { }
    }

    extension(HttpClient)
    {
        public static IWebProxy DefaultProxy => WebRequest.DefaultWebProxy;
    }
}
