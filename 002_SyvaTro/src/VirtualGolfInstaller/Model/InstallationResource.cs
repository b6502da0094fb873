/*
 * Wraps either a staged update folder or a downloaded archive behind a common identifier, version
 * and sizes; each constructor sets exactly one source. Install copies or extracts the source into
 * the installation's staging/Identifier/Version folder on a worker task. Delete removes the
 * underlying folder or archive file.
 */
using Microsoft.Extensions.Logging;
using IxtaNia.Install;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SyvaTro.Helpers;

namespace SyvaTro.VirtualGolfInstaller.Model;

[DebuggerDisplay("{DebuggerDisplay}")]
class InstallationResource
{
    private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
    private readonly StagedUpdate? _stagedUpdate;
    private readonly Api.Range.Abstractions.Models.License.Resource? _resource;
    /// <summary>
    /// ".zip" marks wrappers built from a downloaded archive.
    /// </summary>
    private string DebuggerDisplay => $"{this.Identity()}{(_resource != null ? ".zip" : "")} ({FileSystem.FormatFileSize(Size)})";

    public string Identifier { get; }
    public string Version { get; }
    public long Size { get; }
    public long InstalledSize { get; }

    public async Task Install(Installation installation, IProgress<OperationProgress>? progress = null, CancellationToken token = default)
    {
        await Task.Run(() =>
        {
            var path = Path.Combine(installation.InstallPath, "staging", Identifier, Version);
            if (_stagedUpdate != null)
            {
                FileRoutines.CopyDirectory(_stagedUpdate.Path, path, progress, token);
            }
            else if (_resource != null)
            {
                ExtractZip(_resource.Url.LocalPath, path, progress, token);
                // After extraction the version is written beside the contents as version.txt;
                // copied staged folders get no such file.
                File.WriteAllText(Path.Combine(path, "version.txt"), Version);
            }
        }, token).ConfigureAwait(false);
    }

    public void Delete()
    {
        if (_stagedUpdate != null)
        {
            Log.LogDebug("Deleting {path}", _stagedUpdate.Path);
            Directory.Delete(_stagedUpdate.Path, true);
        }
        else if (_resource != null)
        {
            Log.LogDebug("Deleting {path}", _resource.Url.LocalPath);
            FileRoutines.TryDeleteFile(_resource.Url.LocalPath);
        }
    }

    public InstallationResource(Api.Range.Abstractions.Models.License.Resource resource)
    {
        _resource = resource ?? throw new ArgumentNullException(nameof(resource));
        Identifier = resource.Identifier;
        Version = resource.Version;
        Size = resource.Size;
        // If the local file is a zip, its uncompressed size is used; otherwise the archive size.
        InstalledSize = FileRoutines.IsZipFile(resource.Url.LocalPath, out var uncompressedSize) ? uncompressedSize : Size;
    }

    public InstallationResource(StagedUpdate stagedUpdate)
    {
        _stagedUpdate = stagedUpdate ?? throw new ArgumentNullException(nameof(stagedUpdate));
        Identifier = stagedUpdate.Identifier;
        Version = stagedUpdate.Version;
        // Both sizes are the total length of every file under the folder, including subfolders.
        Size = InstalledSize = new DirectoryInfo(stagedUpdate.Path).EnumerateFiles("*.*", SearchOption.AllDirectories).Sum(f => f.Length);
    }

    private static void ExtractZip(string source, string destination, IProgress<OperationProgress>? progress = null, CancellationToken token = default)
    {
        if (destination == null)
            throw new ArgumentNullException(nameof(destination));

        // Extraction goes to a sibling folder named extract.tmp, and any leftover copy is deleted
        // first.
        var temp = Path.Combine(Path.GetDirectoryName(destination)!, "extract.tmp");
        if (Directory.Exists(temp))
            Directory.Delete(temp, true);
        FileRoutines.ExtractZip(source, temp, progress, token);

        var extracted = new DirectoryInfo(temp).EnumerateFileSystemInfos().ToList();
        // If the archive holds a single top-level folder, that folder's contents become the
        // destination. Example: an archive containing only "Course/..." puts Course's contents
        // directly in destination.
        var extractedSubfolder = (extracted.Count == 1 && extracted[0] is DirectoryInfo directory ? directory.FullName : null);
        // Any existing destination is replaced.
        if (Directory.Exists(destination))
            Directory.Delete(destination, true);

        if (Directory.Exists(extractedSubfolder))
        {
            Directory.Move(extractedSubfolder, destination);
            Directory.Delete(temp);
        }
        else
        {
            Directory.Move(temp, destination);
        }
    }
}
