using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SyvaTro.Api.Data;
using SyvaTro.Api.Range.Abstractions.Models.License;
using SyvaTro.Helpers;
using SyvaTro.VirtualGolfInstaller.Download;

namespace SyvaTro.VirtualGolfInstaller.Model;

/// <summary>
/// Replaces the running installer with the newest offered version, when that is newer.
/// </summary>
class UpdateOperation : Operation
{
    public UpdateOperation(IEnumerable<Resource> resources)
    {
        Resource = resources.Select(r => (r, version: SemanticVersion.Parse(r.Version)))
            .Where(x => x.version > Program.Version)
            .OrderByDescending(x => x.version)
            .Select(x => x.r)
            .FirstOrDefault();

        TotalBytes = Resource?.Size ?? 0;
    }

    /// <summary>
    /// The newest version offered, or null when none is newer than the running one.
    /// </summary>
    public Resource Resource { get; }

    public override bool IsExecutable => Resource != null;

    public override async Task Execute(IProgress<OperationProgress> totalProgress = null, IProgress<OperationProgress> fileProgress = null, CancellationToken token = default)
    {
        var executable = Program.Executable.FullName;
        var download = executable + ".update";
        var extracted = download + ".d";

        totalProgress?.Report(new OperationProgress(1, 1));
        fileProgress?.Report(new OperationProgress(0, Resource.Size));

        await DownloadService.DownloadFileAsync(Resource.Url, download, new DirectProgress<long>(progress => fileProgress?.Report(new OperationProgress(progress, Resource.Size))), token)
            .ConfigureAwait(false);

        FileRoutines.ExtractZip(download, extracted, token: token);

        // A running executable cannot be overwritten, but it can be renamed.
        File.Move(executable, executable + ".old", true);
        File.Move(Path.Combine(extracted, Program.Executable.Name), executable);
        File.Delete(download);
        Directory.Delete(extracted, true);
    }
}
