// Plain stand-ins for what only Windows or a ribbon library that no registry serves provide: they do nothing.
using System;

namespace Zaldaren.Storyline.Deployment
{
    public sealed class DllLoader : IDisposable
    {
        public void Dispose() { }
    }

    public static class VCPlusPlus2015Runtime
    {
        public static void EnsureInstalled() { }
    }
}

namespace Zaldaren.Windows.Forms
{
    public static class RibbonResources
    {
        public static void ApplySandRibbonLanguageSettings() { }
    }
}
