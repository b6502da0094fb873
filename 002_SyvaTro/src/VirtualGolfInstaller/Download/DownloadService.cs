using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SyvaTro.Gui.CS.Modules.Simulator.SyvaTroSim.Services;

namespace SyvaTro.VirtualGolfInstaller.Download;

/// <summary>
/// Client of the SyvaTro API, at the address in the environment variable SYVATRO_API_URL.
/// </summary>
class DownloadService
{
    public const string ApiUrlVariable = "SYVATRO_API_URL";

    private static readonly HttpClient Client = new();

    private readonly string _api;

    private DownloadService(string api) => _api = api;

    public static Task<DownloadService> Create()
    {
        var api = Environment.GetEnvironmentVariable(ApiUrlVariable);

        if (string.IsNullOrEmpty(api))
            throw new InvalidOperationException(ApiUrlVariable + " is not set");

        return Task.FromResult(new DownloadService(api));
    }

    public async Task<LayoutConfiguration> GetLayout() =>
        JsonConvert.DeserializeObject<LayoutConfiguration>(await Client.GetStringAsync(_api + "layout").ConfigureAwait(false));

    public async Task<string[]> GetCoursesWithTag(string tag) =>
        JsonConvert.DeserializeObject<string[]>(await Client.GetStringAsync(_api + "courses?tag=" + Uri.EscapeDataString(tag)).ConfigureAwait(false));

    /// <summary>
    /// Streams into path + ".tmp" and moves the finished file to path, so a stopped download
    /// never leaves a partial file under the final name. Reports the bytes received so far.
    /// </summary>
    public static async Task DownloadFileAsync(Uri url, string path, IProgress<long> progress, CancellationToken token)
    {
        var temp = path + ".tmp";

        using (var response = await Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
        {
            response.EnsureSuccessStatusCode();

            await using var source = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
            await using var target = File.Create(temp);

            var buffer = new byte[81920];
            long received = 0;
            int read;

            while ((read = await source.ReadAsync(buffer, token).ConfigureAwait(false)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read), token).ConfigureAwait(false);
                progress?.Report(received += read);
            }
        }

        File.Move(temp, path, true);
    }
}
