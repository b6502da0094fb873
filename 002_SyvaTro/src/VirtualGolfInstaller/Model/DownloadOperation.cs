/*
 * Plans and runs downloading license resources into an offline folder. The constructor collects
 * online resources of four types, limiting courses to the chosen identifiers. It compares
 * identities with what the destination already holds to get ResourcesToDownload, optionally marks
 * superseded local copies as ResourcesToRemove, and projects the resulting contents. Execute
 * deletes the removals first, then downloads each archive with retries on I/O errors.
 */
using Microsoft.Extensions.Logging;
using Polly;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SyvaTro.Api.Range.Abstractions.Models.License;
using SyvaTro.Helpers;
using SyvaTro.VirtualGolfInstaller.Download;

namespace SyvaTro.VirtualGolfInstaller.Model;

class DownloadOperation : Operation
{
    private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
    private readonly OfflineInstallation _destination;
    /// <summary>
    /// This order sets the download order: engine, practice, game, then course. Types missing from
    /// the dictionary are skipped.
    /// </summary>
    private static readonly ResourceType[] ResourceTypes = { ResourceType.Engine, ResourceType.Practice, ResourceType.Game, ResourceType.Course };

    public DownloadOperation(IDictionary<ResourceType, Resource[]> resources, string[] courses, OfflineInstallation destination, bool clean = true)
    {
        var online = new List<Resource>();
        foreach (var type in ResourceTypes)
        {
            if (!resources.TryGetValue(type, out var resourceArray))
                continue;

            if (type == ResourceType.Course)
            {
                var selected = courses.ToHashSet();
                online.AddRange(resourceArray.Where(c => selected.Contains(c.Identifier)));
            }
            else
            {
                online.AddRange(resourceArray);
            }
        }

        _destination = destination;
        var downloaded = destination == null ? new InstallationInfo() : new InstallationInfo(destination);
        var downloadedIdentities = downloaded.Resources.Select(x => x.Identity()).ToHashSet();
        // Matching is on identifier plus version, so a new version of an already present
        // identifier is downloaded.
        var toDownload = online.Where(x => !downloadedIdentities.Contains(x.Identity())).ToArray();
        var toRemove = new List<InstallationResource>();
        if (clean && destination != null)
        {
            var onlineIdentities = online.Select(x => x.Identity()).ToHashSet();
            // Outdated means a local resource whose identifier appears online with a different
            // version and whose own identity is not listed online. Example: local A-1.0 with
            // online A-2.0 removes A-1.0, but if A-1.0 is also online it stays.
            var outdated = downloaded.Resources.Join(online, or => or.Identifier, dr => dr.Identifier, (or, dr) => (or: or, dr: dr))
                .Where(b => b.dr.Version != b.or.Version && !onlineIdentities.Contains(b.or.Identity()))
                .Select(b => b.or);
            toRemove.AddRange(outdated);
        }

        ResourcesToRemove = toRemove;
        ResourcesToDownload = toDownload;
        TotalBytes = ResourcesToDownload.Sum(x => x.Size);
        // Projected contents are the current contents minus the removals plus each download
        // wrapped as an InstallationResource.
        Result = destination == null ? downloaded : downloaded.Remove(ResourcesToRemove).Add(ResourcesToDownload.Select(x => new InstallationResource(x)));
    }

    public IReadOnlyList<InstallationResource> ResourcesToRemove { get; }
    public IReadOnlyList<Resource> ResourcesToDownload { get; }

    public override async Task Execute(IProgress<OperationProgress> totalProgress = null, IProgress<OperationProgress> fileProgress = null, CancellationToken token = default)
    {
        var resources = ResourcesToDownload;
        var fileCount = resources.Count;
        foreach (var resource in ResourcesToRemove)
        {
            resource.Delete();
        }

        // Makes sure the download folder exists before any file is written.
        Directory.CreateDirectory(_destination.DownloadFolder);
        for (var i = 0; i < resources.Count; i++)
        {
            if (token.IsCancellationRequested)
                return;

            var r = resources[i];
            totalProgress?.Report(new OperationProgress(i + 1, fileCount));
            fileProgress?.Report(new OperationProgress(0, r.Size));

            var zip = _destination.GetDownloadPath(r);
            // On IOException the download is retried twice more, so there are at most three
            // attempts, and each retry logs its attempt number. Other exceptions propagate.
            // Per-file progress reports bytes received against r.Size.
            await Policy.Handle<IOException>()
                .RetryAsync(2, (exception, retryCount) =>
                {
                    Log.LogWarning("Retrying download {attempt}", retryCount);
                })
                .ExecuteAsync(() => DownloadService.DownloadFileAsync(r.Url, zip, new DirectProgress<long>(progress => fileProgress?.Report(new OperationProgress(progress, r.Size))), token))
                .ConfigureAwait(false);
        }
    }
}
