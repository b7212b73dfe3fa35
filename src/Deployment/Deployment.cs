/*
 * Finds the newest release of a product from a plain-text list served at ServiceUrl, and for
 * Storyline downloads and starts a newer installer. Products starts the fetch once, when it is
 * constructed, and keeps the task, so every GetLatestAsync awaits the same download.
 * StorylineSelfUpdate asks for the "Storyline" entry and compares it with the entry assembly's
 * version.
 */
using Serilog;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Zaldaren.Diagnostics;
using Zaldaren.ThreeSixty.Design.Deployment;

namespace Zaldaren.ThreeSixty.Design.Deployment
{
    public record ProductRelease(string Name, Version Version, Uri InstallerUrl);

    public interface IProducts { Task<ProductRelease?> GetLatestAsync(string name); }

    /// <summary>Fetches the setting ServiceUrl's <c>products</c>, a line each: NAME VERSION INSTALLER-URL.</summary>
    public sealed class Products(ILogger logger) : IProducts
    {
        /// <summary>
        /// The field initializer starts the request at construction. A failed HTTP request leaves
        /// an empty array, so later lookups return null without retrying. A malformed line instead
        /// faults the task, and every GetLatestAsync rethrows that exception.
        /// </summary>
        private readonly Task<ProductRelease[]> releases = FetchAsync(logger);

        private static async Task<ProductRelease[]> FetchAsync(ILogger logger)
        {
            try
            {
                using var client = new HttpClient();
                var lines = (await client.GetStringAsync(ConfigurationManager.AppSettings["ServiceUrl"] + "products").ConfigureAwait(false)).Split(['\n'], StringSplitOptions.RemoveEmptyEntries);
                return lines.Select(line => line.Trim().Split(' ')).Select(fields => new ProductRelease(fields[0], Version.Parse(fields[1]), new Uri(fields[2]))).ToArray();
            }
            catch (HttpRequestException ex)
            {
                logger.Warning(ex, "The products could not be fetched");
                return [];
            }
        }

        /// <summary>
        /// A name may be listed more than once, and the highest Version wins. An unlisted name
        /// gives null.
        /// </summary>
        public async Task<ProductRelease?> GetLatestAsync(string name) => (await releases.ConfigureAwait(false)).Where(release => release.Name == name).OrderByDescending(release => release.Version).FirstOrDefault();
    }
}

namespace Zaldaren.Storyline.Deployment
{
    public interface IStorylineSelfUpdate { Task TryUpdateAsync(); }

    public sealed class StorylineSelfUpdate(IProducts products, ILogger logger) : IStorylineSelfUpdate
    {
        public async Task TryUpdateAsync()
        {
            var latest = await products.GetLatestAsync("Storyline");
            // Nothing happens unless the listed version is strictly newer: 3.2.1 listed against a
            // running 3.2.1 returns here.
            if (latest == null || latest.Version <= AssemblyEx.GetEntryAssembly().GetName().Version)
                return;
            // The download keeps the URL's file name inside the temp folder and overwrites any
            // earlier file with that name.
            var installer = Path.Combine(Path.GetTempPath(), Path.GetFileName(latest.InstallerUrl.LocalPath));
            using (var client = new HttpClient())
                File.WriteAllBytes(installer, await client.GetByteArrayAsync(latest.InstallerUrl));
            logger.Information("Starting the installer of Storyline {Version}", latest.Version);
            Process.Start(installer);
        }
    }
}
