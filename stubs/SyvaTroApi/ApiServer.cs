/*
 * Stand-in for the SyvaTro API, the installer's server, which cannot be had. It serves a data
 * folder on a loopback address with a plain HttpListener:
 *   GET layout            layout.json, each licence resource's Size, Sha256 (upper-case hex) and
 *                         absolute Url computed from the zip served for it
 *   GET courses?tag=<tag> the identifiers that tags.json lists under that tag, else []
 *   GET files/<name>.zip  the bytes of that zip in the data folder, else 404
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace SyvaTroApi;

public sealed class ApiServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _data;
    private readonly string _prefix;

    public ApiServer(string dataFolder, string prefix)
    {
        _data = Path.GetFullPath(dataFolder);
        _prefix = prefix.EndsWith('/') ? prefix : prefix + "/";
        _listener.Prefixes.Add(_prefix);
        _listener.Start();
        _ = Serve();
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            _ = Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            var path = context.Request.Url!.AbsolutePath.Substring(new Uri(_prefix).AbsolutePath.Length);
            var body = path switch
            {
                "layout" => Text(Layout().ToJsonString()),
                "courses" => Text((Tags()[context.Request.QueryString["tag"] ?? ""] ?? new JsonArray()).ToJsonString()),
                _ when path.StartsWith("files/") && ServedFile(path.Substring(6)) is { } file => File.ReadAllBytes(file),
                _ => null,
            };

            response.StatusCode = body is null ? 404 : 200;
            response.ContentType = path.StartsWith("files/") ? "application/zip" : "application/json";
            if (body != null)
                response.OutputStream.Write(body);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
            response.StatusCode = 500;
        }
        finally
        {
            response.Close();
        }
    }

    private JsonNode Layout()
    {
        var layout = JsonNode.Parse(File.ReadAllText(Path.Combine(_data, "layout.json")))!;

        foreach (var resource in layout["LicenseResources"]?.AsArray() ?? new JsonArray())
        {
            var name = $"{resource!["Identifier"]}.{resource["Version"]}.zip";
            var file = ServedFile(name);
            if (file is null)
                continue;

            using var stream = File.OpenRead(file);
            resource["Size"] = stream.Length;
            resource["Sha256"] = Convert.ToHexString(SHA256.HashData(stream));
            resource["Url"] = _prefix + "files/" + Uri.EscapeDataString(name);
        }

        return layout;
    }

    private JsonObject Tags()
    {
        var file = Path.Combine(_data, "tags.json");
        return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsObject() : new JsonObject();
    }

    /// <summary>
    /// A zip lying in the data folder itself, or null.
    /// </summary>
    private string? ServedFile(string name)
    {
        var file = Path.Combine(_data, name);
        return name.EndsWith(".zip") && Path.GetDirectoryName(Path.GetFullPath(file)) == _data && File.Exists(file) ? file : null;
    }

    private static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

    public void Dispose() => _listener.Close();
}
