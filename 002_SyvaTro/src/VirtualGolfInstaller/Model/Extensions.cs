/*
 * Helpers that list an installation's staged updates as resources, plus the identity string used
 * to compare staged updates, license resources and installation resources with each other.
 */
using Microsoft.Extensions.Logging;
using IxtaNia.Install;
using System.Collections.Generic;
using System.Linq;

namespace SyvaTro.VirtualGolfInstaller.Model;

static class Extensions
{
    /// <summary>
    /// Staged updates whose version contains "+" are left out.
    /// </summary>
    public static IList<InstallationResource> GetInstallationResources(this Installation installation) => installation.GetStagedUpdates()
        .Where(x => !x.Version.Contains("+")).Select(x => new InstallationResource(x)).ToArray();

    /// <summary>
    /// For identifier X and version 1.2.0 this gives "X-1.2.0". All three overloads use the same
    /// format, so results compare across types.
    /// </summary>
    public static string Identity(this StagedUpdate update) => $"{update.Identifier}-{update.Version}";
    public static string Identity(this SyvaTro.Api.Range.Abstractions.Models.License.Resource resource) => $"{resource.Identifier}-{resource.Version}";
    public static string Identity(this InstallationResource resource) => $"{resource.Identifier}-{resource.Version}";
}
