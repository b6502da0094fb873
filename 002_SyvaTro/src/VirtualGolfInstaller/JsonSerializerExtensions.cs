/*
 * Json.NET helpers that save a value to a file, creating or truncating it, and load one back.
 * Loading a missing file yields default(T), and the read handle lets others read or delete the
 * file meanwhile.
 */
using Newtonsoft.Json;

namespace SyvaTro.VirtualGolfInstaller;

internal static class JsonSerializerExtensions
{
    public static void WriteToFile<T>(this JsonSerializer serializer, string path, T contents)
    {
        using var fs = File.Create(path);
        using var sw = new StreamWriter(fs);
        serializer.Serialize(new JsonTextWriter(sw), contents);
    }
    
    public static T ReadFromFile<T>(this JsonSerializer serializer, string path)
    {
        if (!File.Exists(path))
            return default;

        using var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
        using var sr = new StreamReader(fs);
        return serializer.Deserialize<T>(new JsonTextReader(sr));
    }
}
