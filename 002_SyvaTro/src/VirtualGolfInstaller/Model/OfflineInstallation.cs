using IxtaNia.Install;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SyvaTro.Api.Range.Abstractions.Models.License;

namespace SyvaTro.VirtualGolfInstaller.Model;

/// <summary>
/// The offline image on a removable drive: staged updates backed up from a PC in its staging
/// folder, and downloaded packages in its download folder.
/// </summary>
class OfflineInstallation
{
    public static InstallationConfig InstallationConfig => InstallationConfig.VirtualGolf2;

    public OfflineInstallation(string path)
    {
        Installation = new IxtaNiaInstallation(InstallationConfig, path);
        DownloadFolder = Path.Combine(path, "downloads");
    }

    public IxtaNiaInstallation Installation { get; }
    public string DownloadFolder { get; }

    /// <summary>
    /// A name that Installation.GetResource reads back to the same identifier and version.
    /// </summary>
    public string GetDownloadPath(Resource resource) => Path.Combine(DownloadFolder, $"{resource.Identifier}.{resource.Version}.zip");

    public IList<InstallationResource> GetInstallationResources()
    {
        var downloads = Directory.Exists(DownloadFolder) ? Directory.GetFiles(DownloadFolder, "*.zip") : Array.Empty<string>();

        return Installation.GetInstallationResources()
            .Concat(downloads.Select(x => IxtaNiaInstallation.GetResource(x)).Where(x => x != null).Select(x => new InstallationResource(x)))
            .ToArray();
    }
}
