using System.IO.Compression;

namespace SyvaTro.Tests;

/// <summary>
/// A temporary folder that is deleted with the test, and a way to make package zips in it.
/// </summary>
public sealed class TestFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("syvatro-tests-").FullName;

    public string this[string relative] => System.IO.Path.Combine(Path, relative);

    /// <summary>
    /// Writes a zip at the relative path holding each file (relative name, text).
    /// </summary>
    public string Zip(string relative, params (string name, string text)[] files)
    {
        var path = this[relative];
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        using var archive = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (name, text) in files)
        {
            using var writer = new StreamWriter(archive.CreateEntry(name).Open());
            writer.Write(text);
        }

        return path;
    }

    /// <summary>
    /// Writes a text file at the relative path, making its folder.
    /// </summary>
    public string File(string relative, string text = "x")
    {
        var path = this[relative];
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        System.IO.File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Deleting removes links without following them.
    /// </summary>
    public void Dispose() => Directory.Delete(Path, true);
}

/// <summary>
/// The SyvaTro API stand-in on a free loopback port, serving a data folder.
/// </summary>
public static class Api
{
    public static (SyvaTroApi.ApiServer server, string url) Start(string dataFolder)
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((System.Net.IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        return (new SyvaTroApi.ApiServer(dataFolder, url), url);
    }
}
