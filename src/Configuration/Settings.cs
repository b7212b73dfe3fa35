/*
 * Exposes appSettings values through small interfaces, one per consumer namespace.
 * StorylineSettings implements all of them, so each consumer depends only on the value it reads.
 * Each property reads AppSettings again on every access rather than keeping a copy.
 */
using System.Configuration;
using Zaldaren.Configuration;
using Zaldaren.Configuration.Subscriptions;
using Zaldaren.Diagnostics;
using Zaldaren.ThreeSixty.Design.ViewModel;
using Zaldaren.ThreeSixty.Model;
using Zaldaren.ThreeSixty.Remoting.Model;

namespace Zaldaren.Configuration
{
    public interface IPrivacySetting { bool OptedOut { get; } }

    /// <summary>The settings of Storyline.exe.config; the bool ones are false unless set true.</summary>
    public sealed class StorylineSettings : IPrivacySetting, ISubscriptionChannelInformation, ICefAccessibilitySetting, IProductInformation, IDesktopServiceConfiguration
    {
        public bool OptedOut => Feature.Setting("PrivacyOptedOut", false);
        /// <summary>
        /// A missing Channel gives an empty string, so callers never get null.
        /// </summary>
        public string RawChannelId => ConfigurationManager.AppSettings["Channel"] ?? "";
        public bool IsCefPreviewAccessibilityEnabled => Feature.Setting("CefPreviewAccessibility", false);
        /// <summary>
        /// Goes through AssemblyEx, so a host that set another entry assembly gets that assembly's
        /// name.
        /// </summary>
        public string Name => AssemblyEx.GetEntryAssembly().GetName().Name;
        public bool IsBundledWithThreeSixtyApp => Feature.Setting("BundledWithThreeSixtyApp", false);
    }
}

namespace Zaldaren.Configuration.Subscriptions
{
    public interface ISubscriptionChannelInformation { string RawChannelId { get; } }
}

namespace Zaldaren.ThreeSixty.Design.ViewModel
{
    public interface ICefAccessibilitySetting { bool IsCefPreviewAccessibilityEnabled { get; } }

    public sealed class GpuAccelerationSetting
    {
        /// <summary>The setting GpuAcceleration: on unless false.</summary>
        public bool IsGpuAccelerationEnabled => Feature.Setting("GpuAcceleration", true);
    }
}

namespace Zaldaren.ThreeSixty.Model
{
    public interface IProductInformation { string Name { get; } }
}

namespace Zaldaren.ThreeSixty.Remoting.Model
{
    public interface IDesktopServiceConfiguration { bool IsBundledWithThreeSixtyApp { get; } }
}
