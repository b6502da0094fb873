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
    private readonly StagedUpdate? _u;
    private readonly Api.Range.Abstractions.Models.License.Resource? _r;
    private string DebuggerDisplay => $"{this.Identity()}{(_r != null ? ".zip" : "")} ({FileSystem.FormatFileSize(Size)})";

    public string Identifier { get; }
    public string Version { get; }
    public long Size { get; }
    public long InstalledSize { get; }

    public async Task Install(Installation installation, IProgress<OperationProgress>? progress = null, CancellationToken token = default)
    {
        await Task.Run(() =>
        {
            var path = Path.Combine(installation.InstallPath, "staging", Identifier, Version);
            if (_u != null)
            {
                FileRoutines.CopyDirectory(_u.Path, path, progress, token);
            }
            else if (_r != null)
            {
                ExtractZip(_r.Url.LocalPath, path, progress, token);
                File.WriteAllText(Path.Combine(path, "version.txt"), Version);
            }
        }, token).ConfigureAwait(false);
    }

    public void Delete()
    {
        if (_u != null)
        {
            Log.LogDebug("Deleting {path}", _u.Path);
            Directory.Delete(_u.Path, true);
        }
        else if (_r != null)
        {
            Log.LogDebug("Deleting {path}", _r.Url.LocalPath);
            FileRoutines.TryDeleteFile(_r.Url.LocalPath);
        }
    }

    public InstallationResource(Api.Range.Abstractions.Models.License.Resource r)
    {
        _r = r ?? throw new ArgumentNullException(nameof(r));
        Identifier = r.Identifier;
        Version = r.Version;
        Size = r.Size;
        InstalledSize = FileRoutines.IsZipFile(r.Url.LocalPath, out var uncompressedSize) ? uncompressedSize : Size;
    }

    public InstallationResource(StagedUpdate u)
    {
        _u = u ?? throw new ArgumentNullException(nameof(u));
        Identifier = u.Identifier;
        Version = u.Version;
        Size = InstalledSize = new DirectoryInfo(u.Path).EnumerateFiles("*.*", SearchOption.AllDirectories).Sum(f => f.Length);
    }

    private static void ExtractZip(string source, string destination, IProgress<OperationProgress>? progress = null, CancellationToken token = default)
    {
        if (destination == null)
            throw new ArgumentNullException(nameof(destination));

        var temp = Path.Combine(Path.GetDirectoryName(destination)!, "extract.tmp");
        if (Directory.Exists(temp))
            Directory.Delete(temp, true);
        FileRoutines.ExtractZip(source, temp, progress, token);

        var extracted = new DirectoryInfo(temp).EnumerateFileSystemInfos().ToList();
        var extractedSubfolder = (extracted.Count == 1 && extracted[0] is DirectoryInfo f ? f.FullName : null);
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
