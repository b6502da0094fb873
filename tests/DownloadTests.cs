/*
 * Tests the download service and DownloadOperation against an ApiServer started on a temporary
 * data folder. They cover fetching only tagged courses into an offline image, leaving nothing
 * under the final name on cancellation, and failing when the address variable or a served file is
 * missing. xUnit builds a fresh instance, and so a fresh folder and server, for each test.
 */
using SyvaTro.Api.Range.Abstractions.Models.License;
using SyvaTro.Helpers;
using SyvaTro.VirtualGolfInstaller.Download;
using SyvaTro.VirtualGolfInstaller.Model;
using Xunit;

namespace SyvaTro.Tests;

/// <summary>
/// The download job against the SyvaTro API stand-in, found through SYVATRO_API_URL.
/// </summary>
public class DownloadTests : IDisposable
{
    /// <summary>
    /// Created per test and disposed in Dispose, together with its files.
    /// </summary>
    private readonly TestFolder _folder = new();
    private readonly SyvaTroApi.ApiServer _server;
    private readonly string _url;

    public DownloadTests()
    {
        // Entries carry no Size, Sha256 or Url; the server's layout endpoint fills these in from
        // the matching zip.
        _folder.File("api/layout.json", """
            { "Layout": { "Pages": [] }, "LicenseResources": [
              { "Identifier": "pebble_beach", "Version": "1.2.0", "Type": "PG2Course", "Title": "Pebble Beach" },
              { "Identifier": "st_andrews", "Version": "1.1.0", "Type": "PG2Course", "Title": "St Andrews" } ] }
            """);
        // Only pebble_beach is listed under TopGlobal, so st_andrews stays offered but untagged.
        _folder.File("api/tags.json", """{ "TopGlobal": [ "pebble_beach" ] }""");
        // Zip names follow <identifier>.<version>.zip so the server can pair them with layout
        // entries.
        _folder.Zip("api/pebble_beach.1.2.0.zip", ("pebble_beach.unity3d", "scene"), ("pebble_beach.description", "text"));
        _folder.Zip("api/st_andrews.1.1.0.zip", ("st_andrews.unity3d", "scene"), ("st_andrews.description", "text"));
        // 8 << 20 is 8 MiB, far more than one 81920-byte read, so a cancel at the first progress
        // report lands mid-transfer.
        File.WriteAllBytes(_folder["api/large.1.0.0.zip"], new byte[8 << 20]);
        (_server, _url) = Api.Start(_folder["api"]);
        // The variable is process-wide, which is why Dispose sets it back to null.
        Environment.SetEnvironmentVariable(DownloadService.ApiUrlVariable, _url);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(DownloadService.ApiUrlVariable, null);
        _server.Dispose();
        _folder.Dispose();
    }

    [Fact]
    public async Task Download_fetches_the_tagged_courses_from_the_api_into_the_offline_image()
    {
        var service = await DownloadService.Create();
        var layout = await service.GetLayout();
        var top = await service.GetCoursesWithTag("TopGlobal");
        var resources = new Dictionary<ResourceType, Resource[]> { [ResourceType.Course] = layout.LicenseResources };
        var offline = new OfflineInstallation(_folder["drive/SyvaTro Course Installer"]);

        await new DownloadOperation(resources, top, offline).Execute();

        var zip = offline.GetDownloadPath(layout.LicenseResources[0]);
        // The downloaded bytes hash to the Sha256 that the server computed for the layout.
        Assert.Equal(layout.LicenseResources[0].Sha256, IxtaNia.Install.Installation.GetCheckSum(zip));
        // Only the tagged pebble_beach lands in the image; untagged st_andrews is not downloaded.
        Assert.Equal(new[] { "pebble_beach-1.2.0" }, offline.GetInstallationResources().Select(x => x.Identity()));
        // With the file already present, a second plan moves nothing and is not executable.
        Assert.False(new DownloadOperation(resources, top, offline).IsExecutable);
        // An unknown tag yields an empty list, not a 404.
        Assert.Empty(await service.GetCoursesWithTag("Unknown"));
    }

    [Fact]
    public async Task A_cancelled_download_leaves_no_file_under_the_final_name()
    {
        var path = _folder["large.zip"];
        using var cancel = new CancellationTokenSource();

        // The progress callback cancels at the first report, so the next read or write throws.
        // ThrowsAnyAsync also accepts TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            DownloadService.DownloadFileAsync(new Uri(_url + "files/large.1.0.0.zip"), path, new DirectProgress<long>(_ => cancel.Cancel()), cancel.Token));

        // Only the .tmp file was written, and it is never moved to the final name.
        Assert.False(File.Exists(path));
    }

    [Fact]
    public async Task DownloadService_needs_the_api_address()
    {
        Environment.SetEnvironmentVariable(DownloadService.ApiUrlVariable, null);

        await Assert.ThrowsAsync<InvalidOperationException>(DownloadService.Create);
        // DownloadFileAsync is static and takes a full URL, so it needs no address variable. The
        // 404 for a missing file surfaces through EnsureSuccessStatusCode as HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => DownloadService.DownloadFileAsync(new Uri(_url + "files/missing.zip"), _folder["missing.zip"], null, default));
    }
}
