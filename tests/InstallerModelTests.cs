using IxtaNia.Install;
using SyvaTro.Api.Range.Abstractions.Models.License;
using SyvaTro.VirtualGolfInstaller;
using SyvaTro.VirtualGolfInstaller.Model;
using Xunit;

namespace SyvaTro.Tests;

public class InstallerModelTests : IDisposable
{
    private readonly TestFolder _folder = new();
    private readonly OfflineInstallation _offline;
    private readonly IxtaNiaInstallation _pc;

    public InstallerModelTests()
    {
        _offline = new OfflineInstallation(_folder["drive/SyvaTro Course Installer"]);
        _pc = new IxtaNiaInstallation(OfflineInstallation.InstallationConfig, _folder["pc"]);
    }

    public void Dispose() => _folder.Dispose();

    private static Resource Offer(string identifier, string version, long size = 10) =>
        new() { Identifier = identifier, Version = version, Size = size, Url = new Uri($"http://127.0.0.1/{identifier}.{version}.zip") };

    private string Downloaded(string identifier, string version) =>
        _folder.Zip(_offline.GetDownloadPath(Offer(identifier, version)), ($"{identifier}.unity3d", "scene " + version));

    private static void Staged(Installation installation, string identifier, string version) =>
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(installation.InstallPath, "staging", identifier, version)).FullName, "a"), version);

    private static string[] Identities(IEnumerable<InstallationResource> resources) => resources.Select(x => x.Identity()).Order().ToArray();

    [Fact]
    public void DownloadOperation_plans_the_missing_packages_and_removes_outdated_ones_when_clean()
    {
        Downloaded("pebble_beach", "1.0.0");
        var resources = new Dictionary<ResourceType, Resource[]>
        {
            [ResourceType.Course] = new[] { Offer("pebble_beach", "1.2.0", 20), Offer("st_andrews", "1.1.0") },
            [ResourceType.Engine] = new[] { Offer("_vgengine", "2.0.0") },
        };

        var clean = new DownloadOperation(resources, new[] { "pebble_beach" }, _offline);
        var keep = new DownloadOperation(resources, new[] { "pebble_beach" }, _offline, clean: false);

        Assert.Equal(new[] { "_vgengine-2.0.0", "pebble_beach-1.2.0" }, clean.ResourcesToDownload.Select(x => x.Identity()));
        Assert.Equal(new[] { "pebble_beach-1.0.0" }, Identities(clean.ResourcesToRemove));
        Assert.Equal(30, clean.TotalBytes);
        Assert.Equal(new[] { "_vgengine-2.0.0", "pebble_beach-1.2.0" }, Identities(clean.Result.Resources));
        Assert.Empty(keep.ResourcesToRemove);
        Assert.Equal(new[] { "_vgengine-2.0.0", "pebble_beach-1.0.0", "pebble_beach-1.2.0" }, Identities(keep.Result.Resources));
    }

    [Fact]
    public void BackupOperation_plans_the_newest_versions_or_all_that_the_offline_image_lacks()
    {
        Staged(_pc, "pebble_beach", "1.0.0");
        Staged(_pc, "pebble_beach", "1.10.0");
        Staged(_pc, "pebble_beach", "1.2.0");
        Staged(_pc, "_vgengine", "2.0.0");
        Staged(_offline.Installation, "_vgengine", "2.0.0");

        var newest = new BackupOperation(_pc, _offline);
        var all = new BackupOperation(_pc, _offline, onlyNewest: false);

        Assert.Equal(new[] { "pebble_beach-1.10.0" }, Identities(newest.ResourcesToBackup));
        Assert.Equal(new[] { "pebble_beach-1.0.0", "pebble_beach-1.10.0", "pebble_beach-1.2.0" }, Identities(all.ResourcesToBackup));
        Assert.Equal(new[] { "_vgengine-2.0.0", "pebble_beach-1.10.0" }, Identities(newest.Result.Resources));
        Assert.Equal("1.10.0".Length, newest.TotalBytes);
    }

    [Fact]
    public async Task InstallOperation_extracts_what_this_PC_lacks_into_its_staging_and_cleans_older_versions()
    {
        Downloaded("pebble_beach", "1.2.0");
        Staged(_offline.Installation, "_vgengine", "2.0.0");
        Staged(_pc, "_vgengine", "2.0.0");
        Staged(_pc, "pebble_beach", "1.0.0");

        var operation = new InstallOperation(_offline, _pc, clean: true);

        Assert.Equal(new[] { "_vgengine-2.0.0", "pebble_beach-1.0.0" }, Identities(operation.InstallationInfo.Resources));
        Assert.Equal(new[] { "pebble_beach-1.2.0" }, Identities(operation.ResourcesToInstall));
        Assert.Equal(new[] { "_vgengine-2.0.0", "pebble_beach-1.2.0" }, Identities(operation.Result.Resources));

        await operation.Execute();
        await operation.ResourcesToInstall[0].Install(_pc);

        var staged = Assert.Single(_pc.GetStagedUpdates("pebble_beach"));
        Assert.Equal("1.2.0", staged.Version);
        Assert.Equal("scene 1.2.0", File.ReadAllText(Path.Combine(staged.Path, "pebble_beach.unity3d")));
        Assert.Equal("1.2.0", File.ReadAllText(Path.Combine(staged.Path, "version.txt")));
        Assert.False(new InstallOperation(_offline, _pc).IsExecutable);

        var zip = _offline.GetDownloadPath(Offer("pebble_beach", "1.2.0"));
        Assert.ThrowsAny<OperationCanceledException>(() => FileRoutines.ExtractZip(zip, _folder["cancelled"], token: new CancellationToken(true)));
        Assert.False(File.Exists(_folder["cancelled/pebble_beach.unity3d"]));
        Directory.CreateDirectory(_folder["taken/pebble_beach.unity3d"]);
        Assert.Throws<UnauthorizedAccessException>(() => FileRoutines.ExtractZip(zip, _folder["taken"]));
        Assert.False(new InstallOperation(null, _pc, clean: true).IsExecutable);
    }

    [Fact]
    public void OfflineInstallation_lists_staged_versions_and_downloaded_zips()
    {
        Staged(_offline.Installation, "_vgengine", "2.0.0");
        Staged(_offline.Installation, "_vgengine", "extract.tmp");
        Staged(_offline.Installation, "_vgengine", "2.0.0+0A1B2C3D4E");
        var zip = Downloaded("pebble_beach", "1.2.0");
        _folder.File(zip + ".tmp");
        _folder.File(Path.Combine(_offline.DownloadFolder, "notes.zip"));

        var resources = _offline.GetInstallationResources();

        Assert.Equal(new[] { "_vgengine-2.0.0", "pebble_beach-1.2.0" }, Identities(resources));
        Assert.Equal(new FileInfo(zip).Length, resources.Single(x => x.Identifier == "pebble_beach").Size);
        Assert.Equal("scene 1.2.0".Length, resources.Single(x => x.Identifier == "pebble_beach").InstalledSize);
    }

    [Fact]
    public void UpdateOperation_offers_the_newest_version_above_the_running_one()
    {
        var update = new UpdateOperation(new[] { Offer("_vgcourseinstaller", "0.0.1"), Offer("_vgcourseinstaller", "99.0.0", 5), Offer("_vgcourseinstaller", "98.0.0") });

        Assert.True(update.IsExecutable);
        Assert.Equal(("99.0.0", 5L), (update.Resource.Version, update.TotalBytes));
        Assert.False(new UpdateOperation(new[] { Offer("_vgcourseinstaller", "0.0.1") }).IsExecutable);
    }

    [Fact]
    public void Settings_are_saved_and_loaded_as_json()
    {
        new Settings { AllCourses = false, SelectedCourses = new[] { "pebble_beach" } }.Save(_folder.Path);

        var loaded = Settings.Load(_folder.Path);

        Assert.False(loaded.AllCourses);
        Assert.Equal(new[] { "pebble_beach" }, loaded.SelectedCourses);
        Assert.Null(Settings.Load(_folder["missing"]));
    }
}
