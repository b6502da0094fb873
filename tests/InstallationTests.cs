/*
 * Tests staging, installing, listing, update offers, uninstalling and repackaging against real
 * folders, using zips built on the fly in a per-test TestFolder. Staging copies or downloads a
 * zip, checks its checksum and extracts it under staging/<identifier>/<version>. Installing makes
 * the executable, the courses folder and each course reachable as links, which the tests check
 * through LinkTarget.
 */
using IxtaNia.Install;
using SyvaTro.Api.Range.Abstractions.Models.License;
using Xunit;

namespace SyvaTro.Tests;

public class InstallationTests : IDisposable
{
    private readonly TestFolder _folder = new();
    private readonly VirtualGolf2Installation _installation;

    public InstallationTests() => _installation = new VirtualGolf2Installation(_folder["install"]);

    public void Dispose() => _folder.Dispose();

    /// <summary>
    /// The scene folder name can differ from the identifier; later tests use this to show that a
    /// course's path follows the folder inside the zip.
    /// </summary>
    private string CourseZip(string version, string scene = "pebble_beach") =>
        _folder.Zip($"zips/pebble_beach.{version}.zip", ($"{scene}/{scene}.unity3d", "scene " + version), ($"{scene}/{scene}.description", "text"));

    private string IxtaNiaZip(string version) =>
        _folder.Zip($"zips/_ixtania.{version}.zip", ("IxtaNia.exe", "exe"), ("IxtaNia_Data/StreamingAssets/readme.txt", "x"));

    /// <summary>
    /// GetResource reads identifier and version from the zip's file name; only the type is given
    /// here.
    /// </summary>
    private Task<StagedUpdate> Stage(Installation installation, string zip, string type) =>
        installation.Stage(Installation.GetResource(zip, type));

    [Fact]
    public async Task Stage_copies_verifies_and_extracts_a_package_from_a_file()
    {
        var resource = Installation.GetResource(CourseZip("1.0.0"), CourseType.PG2Course);
        // Url points at the local zip, so its LocalPath is the file to hash.
        resource.Sha256 = Installation.GetCheckSum(resource.Url.LocalPath);
        var reports = new List<StagingProgress>();

        var staged = await _installation.Stage(resource, new DirectProgress<StagingProgress>(reports.Add));

        Assert.Equal(_folder["install/staging/pebble_beach/1.0.0"], staged.Path);
        // The zip's top-level scene folder is flattened: the scene file sits directly in the
        // staged folder.
        Assert.Equal("scene 1.0.0", File.ReadAllText(Path.Combine(staged.Path, "pebble_beach.unity3d")));
        // Staging writes the version into version.txt.
        Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(staged.Path, "version.txt")));
        // No zip or other file is left beside the version folders.
        Assert.Empty(Directory.GetFiles(_folder["install/staging/pebble_beach"]));
        // The last progress report covers the whole package.
        Assert.Equal(resource.Size, reports.Last().StagedBytes);
    }

    [Fact]
    public async Task Stage_downloads_a_package_from_an_http_url()
    {
        var zip = CourseZip("1.0.0");
        var (server, url) = Api.Start(Path.GetDirectoryName(zip)!);
        using var _ = server;

        // A hand-built Resource with an http Url, whose Size and Sha256 come from the served file,
        // is staged through the download path.
        var staged = await _installation.Stage(new Resource
        {
            Identifier = "pebble_beach", Version = "1.0.0", Type = CourseType.PG2Course,
            Url = new Uri(url + "files/pebble_beach.1.0.0.zip"), Size = new FileInfo(zip).Length, Sha256 = Installation.GetCheckSum(zip),
        });

        Assert.True(File.Exists(Path.Combine(staged.Path, "pebble_beach.description")));
    }

    [Fact]
    public async Task Stage_refuses_a_package_whose_checksum_differs()
    {
        var resource = Installation.GetResource(CourseZip("1.0.0"), CourseType.PG2Course);
        // Any checksum other than the file's must be refused.
        resource.Sha256 = new string('0', 64);

        // The InvalidDataException from the check arrives wrapped in an ApplicationException.
        var e = await Assert.ThrowsAsync<ApplicationException>(() => _installation.Stage(resource));

        Assert.IsType<InvalidDataException>(e.InnerException);
        // A refused package leaves no version folder behind.
        Assert.False(Directory.Exists(_folder["install/staging/pebble_beach/1.0.0"]));
    }

    [Fact]
    public async Task Install_links_an_IxtaNia_executable_and_its_courses_folder()
    {
        var staged = await Stage(_installation, IxtaNiaZip("1.0.0"), ExecutableType.IxtaNia);

        var installed = await _installation.Install(staged);

        Assert.Equal("1.0.0", installed.Version);
        Assert.Equal("1.0.0", _installation.GetExecutable().Version);
        // The courses folder inside the data folder is a link to the installation's shared Courses
        // folder.
        Assert.Equal(_folder["install/Courses"], new DirectoryInfo(Path.Combine(_installation.DataFolderPath, "StreamingAssets", "Courses")).LinkTarget);
        // The staged executable is marked runnable for its user.
        Assert.True(File.GetUnixFileMode(Path.Combine(staged.Path, "IxtaNia.exe")).HasFlag(UnixFileMode.UserExecute));
    }

    [Fact]
    public async Task Install_links_a_PerformanceStudio_executable()
    {
        var installation = new PerformanceStudioInstallation(_folder["tps"]);
        var zip = _folder.Zip("zips/_tps.2.1.0.zip", ("Contoso Performance Studio.exe", "exe"), ("Modules/module.dll", "x"));

        await installation.Install(await Stage(installation, zip, ExecutableType.PerformanceStudio));

        Assert.Equal("2.1.0", installation.GetExecutable().Version);
        // The staged Modules folder is reachable through ModulesFolderPath.
        Assert.Equal("x", File.ReadAllText(Path.Combine(installation.ModulesFolderPath, "module.dll")));
    }

    [Fact]
    public async Task Install_links_a_course_and_drops_the_links_of_its_older_versions()
    {
        // Versions 1 and 2 use different scene folders, so each version's link target differs.
        await _installation.Install(await Stage(_installation, CourseZip("1.0.0", "pebble_beach_1"), CourseType.PG2Course));

        var installed = await _installation.Install(await Stage(_installation, CourseZip("2.0.0", "pebble_beach_2"), CourseType.PG2Course));

        Assert.Equal("2.0.0", installed.Version);
        // Installing 2.0.0 dropped the link of 1.0.0, leaving a single course.
        var course = Assert.Single(_installation.GetCourses());
        // The path is the scene folder under Courses, not the identifier.
        Assert.Equal(("pebble_beach", "2.0.0", _folder["install/Courses/pebble_beach_2"]), (course.Identifier, course.Version, course.Path));

        // "pebble" is a prefix of "pebble_beach"; installing it must not drop the other course's
        // link, so both remain, in that order.
        var prefix = _folder.Zip("zips/pebble.1.0.0.zip", ("pebble/pebble.unity3d", "scene"), ("pebble/pebble.description", "text"));
        await _installation.Install(await Stage(_installation, prefix, CourseType.PG2Course));
        Assert.Equal(new[] { "pebble", "pebble_beach" }, _installation.GetCourses().Select(x => x.Identifier));
    }

    [Fact]
    public async Task GetStagedUpdates_lists_the_staged_versions_and_skips_other_folders()
    {
        await _installation.Install(await Stage(_installation, IxtaNiaZip("1.0.0"), ExecutableType.IxtaNia));
        await Stage(_installation, CourseZip("1.0.0"), CourseType.PG2Course);
        await Stage(_installation, CourseZip("2.0.0"), CourseType.PG2Course);

        // Order() sorts the versions, so the listing's own order is not part of the check.
        Assert.Equal(new[] { "1.0.0", "2.0.0" }, _installation.GetStagedUpdates("pebble_beach").Select(x => x.Version).Order());
        var executable = Assert.Single(_installation.GetStagedUpdates("_ixtania"));
        Assert.Equal(("1.0.0", ExecutableType.IxtaNia), (executable.Version, executable.Type));
        // With no identifier, all staged updates are listed: two course versions and the
        // executable.
        Assert.Equal(3, _installation.GetStagedUpdates().Count);
    }

    [Fact]
    public async Task CheckForUpdates_offers_the_newest_version_that_differs_from_the_installed_one()
    {
        await _installation.Install(await Stage(_installation, IxtaNiaZip("1.0.0"), ExecutableType.IxtaNia));
        await _installation.Install(await Stage(_installation, CourseZip("1.0.0"), CourseType.PG2Course));
        Resource Offer(string id, string version, string type, string platform = null) => new() { Identifier = id, Version = version, Type = type, Platform = platform };
        var offered = new[]
        {
            Offer("st_andrews", "1.0.0", CourseType.PG2Course), Offer("pebble_beach", "1.0.0", CourseType.PG2Course),
            Offer("_ixtania", "1.2.0", ExecutableType.IxtaNia), Offer("_ixtania", "1.10.0", ExecutableType.IxtaNia),
            Offer("carnoustie", "1.0.0", CourseType.PG2Course, "Plan9"), Offer("_tps", "3.0.0", ExecutableType.PerformanceStudio),
        };

        // _ixtania 1.10.0 wins over 1.2.0 by version order, not text order. st_andrews is offered
        // because it is not installed, while pebble_beach 1.0.0 is not because it matches the
        // installed version. carnoustie targets Plan9, which is not the running platform, and
        // _tps, of the PerformanceStudio type, is not offered either.
        Assert.Equal(new[] { "_ixtania 1.10.0", "st_andrews 1.0.0" }, _installation.CheckForUpdates(offered).Select(x => $"{x.Identifier} {x.Version}"));
        Assert.Equal("st_andrews", Assert.Single(_installation.CheckForUpdates(offered, UpdateKind.Courses)).Identifier);
        Assert.Equal("_ixtania", Assert.Single(_installation.CheckForUpdates(offered, UpdateKind.Executable)).Identifier);
        // Joining {1, 2} with {2, 3} gives three pairs: 1 only on the left, 2 on both sides, 3
        // only on the right.
        Assert.Equal(3, new[] { 1, 2 }.FullOuterJoin(new[] { 2, 3 }, o => o, i => i, (o, i) => new object()).Count());
    }

    [Fact]
    public async Task UnInstall_removes_installed_links_staged_folders_and_the_whole_installation()
    {
        var executable = await Stage(_installation, IxtaNiaZip("1.0.0"), ExecutableType.IxtaNia);
        await _installation.Install(executable);
        var course = await Stage(_installation, CourseZip("1.0.0"), CourseType.PG2Course);
        await _installation.Install(course);

        _installation.UnInstall(course);
        _installation.UnInstall(executable);

        Assert.Empty(_installation.GetCourses());
        Assert.Null(_installation.GetExecutable());
        // Uninstalling also removes the identifier's staging folder.
        Assert.False(Directory.Exists(_folder["install/staging/pebble_beach"]));
        Assert.False(File.Exists(_installation.ExecutablePath));

        // The static overload removes the whole installation folder.
        Installation.UnInstall(_installation.InstallPath);

        Assert.False(Directory.Exists(_installation.InstallPath));
    }

    [Fact]
    public async Task Package_zips_a_staged_update_that_stages_again_elsewhere()
    {
        var staged = await Stage(_installation, CourseZip("1.0.0"), CourseType.PG2Course);

        // Package zips the staged folder into packages and returns a Resource whose Url and Sha256
        // describe that zip.
        var package = staged.Package(_folder["packages"]);

        Assert.Equal(Installation.GetCheckSum(package.Url.LocalPath), package.Sha256);
        // The name keeps identifier and version, followed by '+' and build text.
        Assert.StartsWith("pebble_beach.1.0.0+", Path.GetFileName(package.Url.LocalPath));
        // A relative folder gives the same Url, so the path is made absolute.
        Assert.Equal(package.Url, staged.Package(Path.GetRelativePath(Environment.CurrentDirectory, _folder["packages"])).Url);
        // Staging the package into a fresh installation restores the same content.
        var copy = await new VirtualGolf2Installation(_folder["other"]).Stage(package);
        Assert.Equal("scene 1.0.0", File.ReadAllText(Path.Combine(copy.Path, "pebble_beach.unity3d")));
    }

    /// <summary>
    /// Names covered: dot-separated, underscore-separated, with a _win suffix, with '+' build text,
    /// and with no version at all.
    /// </summary>
    [Theory]
    [InlineData("pebble_beach.1.0.0.zip", "pebble_beach", "1.0.0")]
    [InlineData("pebble_beach_1_2_3.zip", "pebble_beach", "1.2.3")]
    [InlineData("_ixtania.2.0.1_win.zip", "_ixtania", "2.0.1")]
    [InlineData("pebble_beach.1.0.0+0A1B2C3D4E.zip", "pebble_beach", "1.0.0")]
    [InlineData("readme.zip", null, null)]
    public void GetResource_reads_identifier_and_version_from_the_archive_name(string name, string identifier, string version)
    {
        // The file holds "12345", five bytes.
        var resource = Installation.GetResource(_folder.File(name, "12345"), "type");

        Assert.Equal((identifier, version), (resource?.Identifier, resource?.Version));
        // For every recognised name, the _win one included, the test expects Linux as the
        // platform.
        Assert.Equal(identifier is null ? null : "Linux", resource?.Platform);
        // An unrecognised name yields a null resource, so Size falls back to 0.
        Assert.Equal(identifier is null ? 0 : 5, resource?.Size ?? 0);
    }
}
