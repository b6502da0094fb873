/*
 * Plans a transfer from an offline image into an installation when it is constructed, by comparing
 * identifier-and-version identities, and carries out that plan in Execute. The constructor fixes
 * the removals, the installs, TotalBytes and the expected Result. Execute deletes the removals
 * first, then installs each planned resource in order, reporting progress.
 */
using IxtaNia.Install;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SyvaTro.VirtualGolfInstaller.Model;

/// <summary>
/// Copies or extracts what the offline image holds and this PC lacks into this PC's staging.
/// With clean, this PC's versions of those identifiers that the image does not hold go first.
/// </summary>
class InstallOperation : Operation
{
    private readonly Installation _destination;

    public InstallationInfo InstallationInfo { get; }

    public InstallOperation(OfflineInstallation source, Installation destination, bool clean = false)
    {
        _destination = destination;
        // A single snapshot of the destination, taken here, is what the whole plan is computed
        // against.
        InstallationInfo = new InstallationInfo(destination);

        // A null source gives an empty plan with TotalBytes 0, so IsExecutable is false.
        var offline = source?.GetInstallationResources() ?? Array.Empty<InstallationResource>();
        var offlineIdentifiers = offline.Select(x => x.Identifier).ToHashSet();
        var offlineIdentities = offline.Select(x => x.Identity()).ToHashSet();
        var installedIdentities = InstallationInfo.Resources.Select(x => x.Identity()).ToHashSet();

        // Matching is by identity, so a different version of an installed identifier still counts
        // as missing and gets installed.
        ResourcesToInstall = offline.Where(x => !installedIdentities.Contains(x.Identity())).ToArray();
        // Only identifiers the image holds are touched. For example, with 1.0.0 on this PC and
        // 2.0.0 in the image, clean removes 1.0.0.
        ResourcesToRemove = clean
            ? InstallationInfo.Resources.Where(x => offlineIdentifiers.Contains(x.Identifier) && !offlineIdentities.Contains(x.Identity())).ToArray()
            : Array.Empty<InstallationResource>();

        TotalBytes = ResourcesToInstall.Sum(x => x.Size);
        // Result is the predicted outcome of the plan, computed before anything runs.
        Result = InstallationInfo.Remove(ResourcesToRemove).Add(ResourcesToInstall);
    }

    public IReadOnlyList<InstallationResource> ResourcesToRemove { get; }
    public IReadOnlyList<InstallationResource> ResourcesToInstall { get; }

    public override async Task Execute(IProgress<OperationProgress> totalProgress = null, IProgress<OperationProgress> fileProgress = null, CancellationToken token = default)
    {
        foreach (var resource in ResourcesToRemove)
        {
            resource.Delete();
        }

        for (var i = 0; i < ResourcesToInstall.Count; i++)
        {
            // Cancellation is checked only between resources; removals already made and earlier
            // installs stay.
            if (token.IsCancellationRequested)
                return;

            var r = ResourcesToInstall[i];
            // The count is 1-based and reported before that resource's install starts.
            totalProgress?.Report(new OperationProgress(i + 1, ResourcesToInstall.Count));
            fileProgress?.Report(new OperationProgress(0, r.Size));

            await r.Install(_destination, fileProgress, token).ConfigureAwait(false);
        }
    }
}
