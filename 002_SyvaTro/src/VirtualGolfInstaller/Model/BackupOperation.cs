/*
 * Plans and runs copying of resources from an installed copy into an offline installation. The
 * constructor works out which resources to copy, how many bytes they take and how the destination
 * will look afterwards (Result). Execute then stages each planned resource into the destination.
 * Execute relies on the destination stored by the constructor.
 */
using IxtaNia.Install;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SyvaTro.VirtualGolfInstaller.Model;

class BackupOperation : Operation
{
    private readonly OfflineInstallation _destination;

    public InstallationInfo InstallationInfo { get; }
    public InstallationInfo OfflineInstallationInfo { get; }

    public BackupOperation(Installation source, OfflineInstallation destination, bool onlyNewest = true)
    {
        _destination = destination;
        
        InstallationInfo = new InstallationInfo(source);
        OfflineInstallationInfo = destination == null ? new InstallationInfo() : new InstallationInfo(destination);

        IEnumerable<InstallationResource> resources = InstallationInfo.Resources;
        if (onlyNewest)
        {
            // The offline set is merged with the source set, where Add skips identities already
            // present. Then the highest semantic version for each identifier is kept. The join
            // uses the resource objects themselves as keys, so only source objects that won for
            // their identifier survive. Example: offline A-1.2 and source A-1.1 gives no A to
            // copy, while source A-1.3 is copied.
            var online = OfflineInstallationInfo.Add(InstallationInfo.Resources).Resources;
            var newest = online.OrderBy(r => r.Identifier).ThenByDescending(r => SyvaTro.Api.Data.SemanticVersion.Parse(r.Version))
                .GroupBy(r => r.Identifier).Select(g => g.First());
            resources = resources.Join(newest, r => r, n => n, (r, n) => (r: r, n: n))
                .OrderBy(b => b.r.Identifier).ThenByDescending(b => SyvaTro.Api.Data.SemanticVersion.Parse(b.r.Version))
                .GroupBy(b => b.r.Identifier, b => b.r).Select(g => g.First());
        }
        else
        {
            // Without onlyNewest, every source resource whose identifier-version string is missing
            // offline is copied, including older versions.
            var offlineIdentities = OfflineInstallationInfo.Resources.Select(x => x.Identity()).ToHashSet();
            resources = resources.Where(x => !offlineIdentities.Contains(x.Identity()));
        }

        ResourcesToBackup = resources.ToArray();
        TotalBytes = ResourcesToBackup.Sum(x => x.Size);

        // Projected destination contents after the backup; with no destination it is the empty
        // placeholder snapshot.
        Result = destination == null ? OfflineInstallationInfo : OfflineInstallationInfo.Add(ResourcesToBackup);
    }

    public IReadOnlyList<InstallationResource> ResourcesToBackup { get; }

    public override async Task Execute(IProgress<OperationProgress> totalProgress = null, IProgress<OperationProgress> fileProgress = null, CancellationToken token = default)
    {
        var backup = _destination.GetInstallationResources();
        for (var i = 0; i < ResourcesToBackup.Count; i++)
        {
            if (token.IsCancellationRequested)
                return;

            var r = ResourcesToBackup[i];
            // The index is reported 1-based against the total count before the file starts.
            totalProgress?.Report(new OperationProgress(i + 1, ResourcesToBackup.Count));
            fileProgress?.Report(new OperationProgress(0, r.Size));

            // The destination listing is read once before the loop, so it does not reflect items
            // installed earlier in the same run.
            if (backup.Any(x => x.Identifier == r.Identifier && x.Version == r.Version))
                continue;

            await r.Install(_destination.Installation, fileProgress, token).ConfigureAwait(false);
        }
    }
}
