/*
 * These xUnit tests cover the shared file helpers: copy and move when the target name is taken,
 * path helpers, log rotation, reading layout configuration from JSON, raw metadata JSON, and
 * resolving a URI against a self link. Each test works inside its own temporary folder, which is
 * deleted when the test ends. Steps inside a test run in order, and each relies on the files left
 * by the step before it.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using SyvaTro.Api.Range.Abstractions.Models;
using SyvaTro.Gui.CS.Modules.Simulator.SyvaTroSim.Services;
using SyvaTro.Helpers;
using Xunit;
using FileSystem = SyvaTro.Helpers.FileSystem;

namespace SyvaTro.Tests;

public class SharedCodeTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets a fresh folder, and Dispose
    /// removes it afterwards.
    /// </summary>
    private readonly TestFolder _folder = new();

    public void Dispose() => _folder.Dispose();

    [Fact]
    public void Copy_and_move_settle_a_taken_name_by_their_mode()
    {
        var source = _folder.File("a.txt", "new");
        var target = _folder.File("out/a.txt", "old");

        // With KeepExisting the taken target path is returned as it is, and its text stays "old".
        Assert.Equal(target, FileSystem.Copy(source, target, FileCopyMode.KeepExisting));
        Assert.Equal("old", File.ReadAllText(target));
        // KeepBoth numbers the free name starting at (2), so the copy becomes "a (2).txt".
        Assert.Equal(_folder["out/a (2).txt"], FileSystem.Copy(source, target, FileCopyMode.KeepBoth));
        FileSystem.Copy(source, target, FileCopyMode.Overwrite);
        Assert.Equal("new", File.ReadAllText(target));
        // "a (2).txt" already exists from the copy above, so the moved file becomes "a (3).txt".
        // The source is gone afterwards, which the last assertion checks.
        Assert.Equal(_folder["out/a (3).txt"], FileSystem.Move(source, target, FileMoveMode.KeepBoth));
        Assert.Equal(_folder["out/b/a.txt"], new FileInfo(_folder["out/a (3).txt"]).MoveTo(_folder["out/b/a.txt"], FileMoveMode.Overwrite).FullName);
        // Moving a file onto its own path with Overwrite gives back that path, and the next
        // assertions show the text survives.
        Assert.Equal(target, FileSystem.Move(target, target, FileMoveMode.Overwrite));
        Assert.Equal(target, new FileInfo(target).MoveTo(target, FileMoveMode.Overwrite).FullName);
        Assert.Equal("new", File.ReadAllText(target));
        // Seven is not a defined mode, so Copy throws InvalidEnumArgumentException.
        Assert.Throws<InvalidEnumArgumentException>(() => FileSystem.Copy(target, target, (FileCopyMode)7));
        Assert.False(File.Exists(source));
    }

    [Fact]
    public void Path_helpers_sanitize_number_and_relate_paths()
    {
        // EnsureAvailable takes a predicate, so this set acts as the list of existing files.
        var taken = new HashSet<string> { "/x/a.txt", "/x/a (2).txt" };

        Assert.Equal("a_b", PathHelper.SanitizeFileName("a//b"));
        // "a.txt" and "a (2).txt" are both taken, so the first free name is "a (3).txt".
        Assert.Equal("/x/a (3).txt", PathHelper.EnsureAvailable("/x/a.txt", taken.Contains));
        Assert.Equal("b.txt", PathHelper.EnsureAvailable("b.txt", taken.Contains));
        Assert.Equal("sub dir/f.txt", PathHelper.MakeRelative(_folder["root/sub dir/f.txt"], _folder["root"]));
        Assert.Equal(_folder["new"], PathHelper.EnsureDirectoryExists(_folder["new"]));
        Assert.True(Directory.Exists(_folder["new"]));
    }

    [Fact]
    public void LogRotate_moves_a_file_into_numbered_backups_and_drops_the_oldest()
    {
        var log = _folder["app.log"];

        foreach (var text in new[] { "1", "2", "3" })
        {
            File.WriteAllText(log, text);
            PathHelper.LogRotate(log, maxFiles: 2);
        }

        Assert.False(File.Exists(log));
        // Tracing with maxFiles 2: after "1", app.0 holds 1; after "2", app.0 holds 2 and app.1
        // holds 1; after "3", app.0 holds 3 and app.1 holds 2, and "1" is dropped. The log itself
        // is moved away, not copied.
        Assert.Equal(("3", "2"), (File.ReadAllText(_folder["app.0.log"]), File.ReadAllText(_folder["app.1.log"])));
        Assert.False(File.Exists(_folder["app.2.log"]));
    }

    [Fact]
    public void LayoutConfiguration_reads_from_json_and_finds_layout_resources()
    {
        var layout = JsonConvert.DeserializeObject<LayoutConfiguration>(
            """{ "LayoutResources": [ { "Identifier": "x", "Version": "1.0.0" }, { "Identifier": "x", "Version": "1.10.0" }, { "Identifier": "x", "Version": "1.2.0" } ] }""");
        var empty = JsonConvert.DeserializeObject<LayoutConfiguration>("{}");

        Assert.Equal("1.0.0", layout.GetLayoutResource(new LayoutConfiguration.Resource { Identifier = "x", Version = "1.0.0" }).Version);
        // With no version given, 1.10.0 is picked over 1.2.0, so versions compare by number, not
        // as text.
        Assert.Equal("1.10.0", layout.GetLayoutResource(new LayoutConfiguration.LayoutItem { Identifier = "x" }).Version);
        // An unknown version still returns a resource, with the identifier in brackets as its
        // DisplayName.
        Assert.Equal("[x]", layout.GetLayoutResource(new LayoutConfiguration.Resource { Identifier = "x", Version = "3.0.0" }).DisplayName);
        Assert.Equal("[y]", layout.GetLayoutResource(new LayoutConfiguration.LayoutItem { Identifier = "y" }).DisplayName);
        // Empty JSON leaves both lists empty rather than null.
        Assert.Empty(empty.LicenseResources);
        Assert.Empty(empty.LayoutResources);
        Assert.Equal("Shot Analysis", LayoutConfiguration.Default.GetLayoutResource(new LayoutConfiguration.LayoutItem { Identifier = "ShotAnalysis" }).DisplayName);
    }

    [Fact]
    public void Metadata_keeps_its_data_as_raw_json_for_DataObject()
    {
        var metadata = JsonConvert.DeserializeObject<LayoutConfiguration.Metadata>(
            """{ "Identifier": "m", "Data": { "Items": [ { "CourseIdentifier": "pebble_beach", "Campaigns": [ "spring" ] } ] } }""");

        var campaigns = metadata.DataObject<LayoutConfiguration.CourseCampaigns>();

        Assert.Equal(("pebble_beach", "spring"), (campaigns.Items[0].CourseIdentifier, campaigns.Items[0].Campaigns[0]));
        // A second DataObject call returns the same cached instance.
        Assert.Same(campaigns, metadata.DataObject<LayoutConfiguration.CourseCampaigns>());
        // Data serializes back as a JSON object, not a string. Spaces are stripped so formatting
        // does not matter.
        Assert.Contains("\"Data\":{", JsonConvert.SerializeObject(metadata).Replace(" ", ""));
    }

    [Fact]
    public void GetAbsoluteUri_resolves_a_relative_uri_against_the_self_link()
    {
        var file = _folder.File("layout/layout.json");
        LinkObject Self(string href) => new() { Links = { ["self"] = new Link { Href = href } } };

        Assert.Equal("http://host/api/img/a.png", Self("http://host/api/layout").GetAbsoluteUri(new Uri("img/a.png", UriKind.Relative)).AbsoluteUri);
        Assert.Equal(_folder["layout/img/a.png"], Self(file).GetAbsoluteUri(new Uri("img/a.png", UriKind.Relative)).LocalPath);
        Assert.Equal(_folder["layout/img/a.png"], Self(new Uri(file).AbsoluteUri).GetAbsoluteUri(new Uri("img/a.png", UriKind.Relative)).LocalPath);
        // A folder path acts as the base itself, while a file path such as layout.json above has
        // its file name replaced.
        Assert.Equal(_folder["layout/img/a.png"], Self(_folder["layout"]).GetAbsoluteUri(new Uri("img/a.png", UriKind.Relative)).LocalPath);
        // An absolute URI is returned unchanged, whatever the self link is.
        Assert.Equal("http://other/a.png", Self(file).GetAbsoluteUri(new Uri("http://other/a.png")).AbsoluteUri);
    }
}
