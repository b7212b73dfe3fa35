/*
 * Starts the Storyline process. It exits early for app-domain initialization, forwarded sign-in
 * callbacks and SelfHost launches; otherwise it sets up logging, a dependency container, error
 * reporting, the host and CefSharp, then runs the main form's message loop. A storyline link
 * action, a file argument or a queued sign-in callback is deferred until the container, main form
 * or splash is ready. Helpers attach one-shot handlers to the form's first Shown event or the
 * static splash's Closed event and post work with BeginInvoke.
 */
using Zaldaren.Configuration;
using Zaldaren.Configuration.Subscriptions;
using Zaldaren.Design;
using Zaldaren.Diagnostics;
using Zaldaren.ErrorReporting;
using Zaldaren.Model;
using Zaldaren.Storyline.Deployment;
using Zaldaren.Storyline.Forms;
using Zaldaren.Storyline.Import.Quizmaker;
using Zaldaren.Storyline.Internal;
using Zaldaren.Storyline.Internal.Moniker;
using Zaldaren.Storyline.Internal.SignIn;
using Zaldaren.Storyline.Runtime.Remoting;
using Zaldaren.ThreeSixty.Design.Deployment;
using Zaldaren.ThreeSixty.Design.ViewModel;
using Zaldaren.ThreeSixty.Model;
using Zaldaren.ThreeSixty.Remoting.Model;
using Zaldaren.Windows.Forms;
using Autofac;
using CefSharp;
using CefSharp.BrowserSubprocess;
using Microsoft.VisualStudio.Threading;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Windows.Forms;

namespace Zaldaren.Storyline
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // Returns before any other setup when the helper reports an app domain initialization.
            if (AppDomainHelper.IsInitializingAppDomain(args))
            {
                return;
            }
            var commandLine = StorylineMonikerRequest.Parse(args);

            // Only the first argument accepted by OidcData.IsAllowedCallbackArgument counts as a
            // callback; args itself is unchanged.
            string? callbackUrl = args.FirstOrDefault(OidcData.IsAllowedCallbackArgument);
            if (!string.IsNullOrWhiteSpace(callbackUrl))
            {
                // A successful hand-off ends this process without any UI.
                if (StorylineOidcCallbackForwarder.TryForward(callbackUrl, IsAnotherStorylineInstanceRunningForSignIn))
                {
                    return;
                }

                // Forwarding failed but another instance is running, so this process exits with
                // code 1; Environment alone names a different type here.
                if (IsAnotherStorylineInstanceRunningForSignIn())
                {
                    System.Environment.Exit(1);
                }

                // Queued now and dequeued below, once the container and the callback window exist.
                StartupCallbackQueue.Enqueue(callbackUrl);
            }

            Application.SetHighDpiMode(HighDpiMode.DpiUnaware);
            TraceConfiguration.Register();
            HttpClient.DefaultProxy.Credentials = CredentialCache.DefaultCredentials;

            // Link launches bypass SelfHost; a non-negative SelfHost result ends Main.
            bool isStorylineLink = commandLine.Result != default;
            if (!isStorylineLink && SelfHost.Main(args) >= 0)
            {
                return;
            }

            // Hook up error handling
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // Interim handlers cover container setup and are detached once the logger exists.
            InterimErrorReporter.AttachHandlers(Loggers.ErrorReporting, out var handleException, out var handleThreadException);

            ApplicationConfiguration.Initialize();

            AssemblyEx.SetEntryAssembly(Assembly.GetExecutingAssembly());

            ILogsDirectory logs = new LogsDirectory();

            // Disposal runs in reverse: container, then DLL loader, then application log.
            using (new ApplicationLog("Storyline", logs))
            using (new DllLoader())
            using (var container = new ContainerFactory(logs, typeof(exMainForm)).Create())
            {
                var logger = container.Resolve<Serilog.ILogger>();

                // With this feature off, a queued callback is never dequeued.
                if (Features.StorylineSignIn.IsAvailable())
                {
                    container.Resolve<StorylineCallbackMessageWindow>().StartListening();
                    var queuedCallback = StartupCallbackQueue.TryDequeue();
                    if (queuedCallback != null)
                    {
                        logger.Information("Storyline cold-started from a sign-in callback URL; resuming sign-in to consume the pending code");
                        container.Resolve<StorylineSignInLauncher>().TryResumeFromCallbackUrl(queuedCallback);
                    }
                }

                var channelInformation = container.Resolve<ISubscriptionChannelInformation>();

                logger.Information("Application Startup {Name} v{Version}", AssemblyEx.GetEntryAssembly().GetName().Name, AssemblyEx.GetEntryAssembly().GetName().Version);
                logger.Information("Application Channel {Channel}", channelInformation.RawChannelId.ToUpperInvariant());

                // Later failures no longer go through the interim reporter.
                InterimErrorReporter.RemoveHandlers(handleException, handleThreadException);

                // No watchdog runs under a debugger or after an opt-out; using accepts null and
                // disposes nothing.
                using (Debugger.IsAttached || container.Resolve<IPrivacySetting>().OptedOut ? null : container.Resolve<WatchdogOrchestrator>())
                {
                    RibbonResources.ApplySandRibbonLanguageSettings();

                    // Process-wide static hooks, set before Host.Load and the main form and never
                    // reset here.
                    Rules.ApplicationRules = new StorylineApplicationRules();
                    Rules.UserInterfaceRules = new StorylineUserInterfaceRules();
                    ProjectFile.ProjectRules = new StorylineProjectRules();

                    QuizImport.QuizImportRules = new StorylineQuizImportRules();

                    Workspace.LegacyAnimationUpgrader = new StorylineLegacyAnimationUpgrader();

                    using var crashDetection = container.Resolve<CrashDetection>();
                    // Disposed only when this block exits, after the message loop and any
                    // self-update.
                    crashDetection.TryDetect();

                    // Load host
                    logger.Information("Loading Host");
                    // Failure sets exit code 1; returning disposes crash detection, watchdog,
                    // container, DLL loader and log.
                    if (!Host.Load(true))
                    {
                        logger.Information("Host.Load() returned false. Exiting");
                        System.Environment.ExitCode = 1;
                        return;
                    }

                    VCPlusPlus2015Runtime.EnsureInstalled();

                    // Integration test runs skip CefSharp setup.
                    if (!Environment.IsIntegrationTestRun)
                    {
                        var gpuSetting = container.Resolve<GpuAccelerationSetting>();

                        var accessibilitySetting = container.Resolve<ICefAccessibilitySetting>();

                        var cefLogFilePath = Logging.GetCefLogFilePath(logs);

                        // The running executable serves as CEF's browser subprocess; link launches
                        // turn off CEF command-line argument handling.
                        var cefSettings = new DefaultCefSettings(container.Resolve<IProductInformation>(), cefLogFilePath)
                        {
                            EnableRemoteDebugging = Features.DebugPreview.IsAvailable(),
                            EnableGpu = gpuSetting.IsGpuAccelerationEnabled,
                            EnableAccessibility = accessibilitySetting.IsCefPreviewAccessibilityEnabled,

                            BrowserSubprocessPath = System.Environment.ProcessPath,

                            CommandLineArgsDisabled = isStorylineLink,
                        };

                        // Failure is reported silently in the background and is not fatal; startup
                        // continues.
                        if (!Cef.Initialize(cefSettings, false, null))
                        {
                            logger.Error("CefSharp failed to initialize!");
                            var initFailure = new InvalidOperationException("CefSharp failed to initialize");
                            try
                            {
                                // Attaches up to the last 10,000 characters of the CEF log, or a
                                // note if it is missing or unreadable.
                                initFailure.Data["CefLogContents"] = File.Exists(cefLogFilePath)
                                    ? ReadTail(cefLogFilePath, 10_000)
                                    : "(CEF log file not found)";
                            }
                            catch (Exception ex)
                            {
                                initFailure.Data["CefLogContents"] = $"(Failed to read CEF log: {ex.Message})";
                            }
                            container.Resolve<IErrorReporter>()
                                .SendSilentlyAsync(initFailure)
                                .Forget();
                        }
                    }

                    if (!container.Resolve<IDesktopServiceConfiguration>().IsBundledWithThreeSixtyApp)
                    {
                        // Resolved only to construct it; the instance is not kept.
                        container.Resolve<ServiceTrayNotifier>();
                    }

                    // Read once so the IProducts resolve and the post-run self-update agree.
                    var inAppUpdates = Features.InAppUpdatesInStoryline.IsAvailable(false);
                    if (inAppUpdates)
                    {
                        container.Resolve<IProducts>();
                    }

                    var mainForm = container.Resolve<exMainForm>();

                    // Only one path runs: a storyline link, or else args[0] as a file; other
                    // arguments are ignored.
                    if (isStorylineLink)
                    {
                        if (Features.StorylineUrlMoniker.IsAvailable())
                        {
                            var action = container.Resolve<IStorylineLinkDispatcher>().Dispatch(commandLine);
                            ScheduleLinkAction(action, mainForm);
                        }
                        else
                        {
                            logger.Information("Ignoring storyline:// launch argument because {Feature} is off", nameof(Features.StorylineUrlMoniker));
                        }
                    }
                    else if (args.Length != 0)
                    {
                        // The closure reads args[0] only when the form runs StartupAction.
                        mainForm.StartupAction = delegate
                        {
                            mainForm.OpenCommandLineFile(args[0]);
                        };
                    }

                    if (!Environment.IsIntegrationTestRun)
                    {
                        var lowDiskSpaceWarning = container.Resolve<LowDiskSpaceStartupWarning>();
                        // Runs on the UI thread after the splash closes; skipped in integration
                        // test runs.
                        RunWhenSplashCloses(mainForm, lowDiskSpaceWarning.WarnIfLow);
                    }

                    // Blocks until the message loop exits.
                    Application.Run(new ApplicationContext(mainForm));

                    if (inAppUpdates)
                    {
                        var selfUpdate = container.Resolve<IStorylineSelfUpdate>();
                        // Runs synchronously after the message loop ends, while the container is
                        // still undisposed.
                        ThreadHelper.JoinableTaskFactory.Run(selfUpdate.TryUpdateAsync);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the end of the file, at most `maxChars` long, starting at a line boundary.
        /// </summary>
        private static string ReadTail(string filePath, int maxChars)
        {
            // ReadWrite sharing allows reading while CEF may still hold the log open.
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(stream);
            if (stream.Length <= maxChars)
            {
                return reader.ReadToEnd();
            }
            // Valid because the reader has not buffered yet. Length counts bytes: a 15,000-byte
            // file seeks to byte 5,000, drops the partial line there and returns the rest.
            stream.Seek(-maxChars, SeekOrigin.End);
            reader.ReadLine();
            return reader.ReadToEnd();
        }

        private static void ScheduleLinkAction(IStorylineLinkAction? action, exMainForm mainForm)
        {
            // A null action gives a null timing, so nothing is scheduled.
            switch (action?.Timing)
            {
                case null:
                    break;
                case StorylineLinkTiming.Startup:
                    // The scheduler's Run becomes StartupAction and its OnShown fires on the first
                    // Shown; it is given BeginInvoke for posting work.
                    if (action is IStorylineLinkFollowUpAction followUp)
                    {
                        var scheduler = new StorylineLinkFollowUpScheduler(followUp, run => mainForm.BeginInvoke(run));
                        RunOnFirstShown(mainForm, scheduler.OnShown);
                        mainForm.StartupAction = scheduler.Run;
                    }
                    else
                    {
                        mainForm.StartupAction = action.Run;
                    }
                    break;
                case StorylineLinkTiming.AfterSplash:
                    RunWhenSplashCloses(mainForm, action.Run);
                    break;
                default:
                    // Unhandled timing values throw instead of being dropped.
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
        }

        private static void RunWhenSplashCloses(Control mainForm, Action run)
        {
            // The splash is a static instance; detach once it closes.
            Splash.Closed += OnSplashClosed;

            void OnSplashClosed()
            {
                // Unsubscribing first makes it one-shot and releases the static event's hold on
                // the form; BeginInvoke queues run on the form's thread.
                Splash.Closed -= OnSplashClosed;
                mainForm.BeginInvoke(run);
            }
        }

        /// <summary>
        /// Runs `run` once, on the form's first `Shown` event.
        /// </summary>
        private static void RunOnFirstShown(Form mainForm, Action run)
        {
            // Null first so the lambda can unsubscribe itself.
            EventHandler? onShown = null;
            onShown = (_, _) =>
            {
                mainForm.Shown -= onShown;
                run();
            };
            mainForm.Shown += onShown;
        }

        /// <summary>
        /// Shared by the forwarder and the exit check in Main.
        /// </summary>
        private static bool IsAnotherStorylineInstanceRunningForSignIn() => StorylineInstances.IsAnotherStorylineInstanceRunning(false);

        /// <summary>
        /// Calls are removed from builds without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AssertUrlMonikerRegistered()
        {
        }

        public static bool IsRegisteredForStoryline()
        {
            // A missing key or non-string default value gives false; the match is
            // case-insensitive.
            using var key = Registry.LocalMachine.OpenSubKey(@"Software\Classes\Zaldaren\shell\open\command");
            return (key?.GetValue(null) as string ?? string.Empty).Contains("Storyline.exe", StringComparison.OrdinalIgnoreCase);
        }
    }
}
