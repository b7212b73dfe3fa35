/*
 * Startup plumbing. ContainerFactory builds the Autofac container from the main form's assembly,
 * DefaultCefSettings maps the app's switches onto CefSharp settings, and the empty subclasses give
 * the static rule slots concrete types.
 */
using Autofac;
using CefSharp;
using Serilog;
using System;
using System.IO;
using System.Linq;
using Zaldaren.Design;
using Zaldaren.Diagnostics;
using Zaldaren.Model;
using Zaldaren.ThreeSixty.Model;

namespace Zaldaren.Storyline.Internal
{
    public sealed class ContainerFactory(ILogsDirectory logs, Type mainFormType)
    {
        public IContainer Create()
        {
            var builder = new ContainerBuilder();
            // Registers every type in the Zaldaren namespace or any of its sub-namespaces as
            // itself and as all its interfaces, each as one shared instance.
            builder.RegisterAssemblyTypes(mainFormType.Assembly).InNamespace("Zaldaren").AsSelf().AsImplementedInterfaces().SingleInstance();
            builder.RegisterInstance(logs);
            // Captures whatever Log.Logger is when Create runs, so Create must come after
            // ApplicationLog has replaced it.
            builder.RegisterInstance(Log.Logger);
            return builder.Build();
        }
    }

    public static class AppDomainHelper
    {
        public static bool IsInitializingAppDomain(string[] args) => args.Contains("--initialize-appdomain");
    }

    public sealed class DefaultCefSettings : CefSettingsBase
    {
        public DefaultCefSettings(IProductInformation product, string logFile)
        {
            LogFile = logFile;
            // The cache sits beside the logs folder. For C:\X\Logs\cef.log and the product
            // Storyline, it is C:\X\StorylineCache.
            RootCachePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(logFile)), product.Name + "Cache");
        }

        public bool EnableRemoteDebugging { set => RemoteDebuggingPort = value ? 8088 : 0; }

        /// <summary>
        /// These setters only add switches. Setting true after false leaves disable-gpu in place.
        /// </summary>
        public bool EnableGpu { set { if (!value) CefCommandLineArgs["disable-gpu"] = "1"; } }

        public bool EnableAccessibility { set { if (value) CefCommandLineArgs["force-renderer-accessibility"] = ""; } }
    }

    public sealed class StorylineApplicationRules : ApplicationRules;

    public sealed class StorylineUserInterfaceRules : UserInterfaceRules;

    public sealed class StorylineProjectRules : ProjectRules;

    public sealed class StorylineLegacyAnimationUpgrader : LegacyAnimationUpgrader;
}

namespace Zaldaren.Storyline.Import.Quizmaker
{
    public abstract class QuizImportRules;

    public static class QuizImport
    {
        public static QuizImportRules? QuizImportRules { get; set; }
    }

    public sealed class StorylineQuizImportRules : QuizImportRules;
}
