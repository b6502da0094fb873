using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace SyvaTro.CS.Gui;

public static class ApplicationInformation
{
    public static readonly string DefaultTpsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SyvaTro", "SyvaTro Performance Studio");

    public const string CompanyName = "SyvaTro";

    public const string ApplicationName = "SyvaTro Performance Studio";

    public const string DatabaseName = "SyvaTro Performance Studio";
    
    public const string DefaultLocalDBFileName = "SyvaTro Performance Studio LocalDB";

    public static DateTime ReleaseDate => new(2001, 1, 1);

    private static readonly ConcurrentDictionary<string, string> VersionCache = new();
    private static readonly Assembly ExecutingAssembly = Assembly.GetExecutingAssembly();
    public static readonly bool IsContinuousIntegrationBuild = ExecutingAssembly.GetCustomAttributes<AssemblyInformationalVersionAttribute>().Any(x => x.InformationalVersion.Contains("-ci."));
    public static readonly bool IsDeveloperBuild = !IsContinuousIntegrationBuild && ExecutingAssembly.GetName().Version.Build == 0;
    public static readonly bool IsInternalBuild = IsContinuousIntegrationBuild || IsDeveloperBuild;
    public static readonly bool IsPublicBuild = !IsInternalBuild;
    public static readonly bool IsDebugBuild =
#if DEBUG
        true;
#else
        false;
#endif

    /// <summary>
    /// True if this build is a prerelease build, and the prerelease period has passed.
    /// </summary>
    public static bool IsPrereleaseExpired => IsPrerelease && DateTime.Now >= CompileDate.AddDays(30);

    public static readonly string Product = ExecutingAssembly.GetCustomAttribute<AssemblyProductAttribute>().Product;

    public static bool IsPrerelease => false;

    /// <summary>
    /// Gets the application version, in the Major format.
    /// </summary>
    public static string ApplicationMajorVersion => VersionCache.GetOrAdd(nameof(ApplicationMajorVersion), _ =>
    {
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        var version = assembly.GetName().Version;
        return version.ToString(1);
    });

    /// <summary>
    /// Gets the application version, in the Major.Minor format.
    /// </summary>
    public static string ApplicationMajorMinorVersion => VersionCache.GetOrAdd(nameof(ApplicationMajorMinorVersion), _ =>
    {
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        var version = assembly.GetName().Version;
        return version.ToString(2);
    });

    /// <summary>
    /// Gets the application version, in the Major.Minor.Build format.
    /// </summary>
    public static string ApplicationMajorMinorBuildVersion => VersionCache.GetOrAdd(nameof(ApplicationMajorMinorBuildVersion), _ =>
    {
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        var version = assembly.GetName().Version;
        return version.ToString(3);
    });

    /// <summary>
    /// Gets the full application version
    /// </summary>
    public static string ApplicationVersion => VersionCache.GetOrAdd(nameof(ApplicationVersion), _ =>
    {
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        var version = assembly.GetCustomAttributes<AssemblyInformationalVersionAttribute>().Select(x => x.InformationalVersion).FirstOrDefault();
        if (IsDeveloperBuild) version = $"{ApplicationMajorMinorBuildVersion}+dev.{Environment.GetEnvironmentVariable("USERNAME")}.{CompileDate:yyy-MM-ddTHH-mm-ss}.{Configuration}";

        return version ?? ApplicationMajorMinorBuildVersion;
    });

    private static string GetVersion(string assemblyName)
    {
        try
        {
            return AssemblyName.GetAssemblyName(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName)).Version.ToString(3);
        }
        catch (Exception)
        {
            return "?.?.?";
        }
    }

    public static string VmsVersion => VersionCache.GetOrAdd("SyvaTroVmsInterface.dll", GetVersion);

    public static string FrameworkVersion => VersionCache.GetOrAdd(nameof(FrameworkVersion), _ =>
    {
        var release = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", 0);
        var version = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version", "?.?.?");
        return $"{version} ({release})";
    });
    /// <summary>
    /// Gets the compile date of the project, using the linker timestamp.
    /// </summary>
    public static DateTime CompileDate
    {
        get
        {
            if (!_compileDate.HasValue) _compileDate = RetrieveLinkerTimestamp(Environment.GetCommandLineArgs()[0]);
            return _compileDate.Value;
        }
    }

    private static DateTime? _compileDate;

    public static string Configuration => IsDebugBuild ? "Debug" : "Release";

    private static DateTime RetrieveLinkerTimestamp(string filePath)
    {
        try
        {
            const int peHeaderOffset = 60;
            const int linkerTimestampOffset = 8;
            var b = new byte[2048];
            FileStream s = null;
            try
            {
                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                s?.Close();
            }
            var dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(BitConverter.ToInt32(b, BitConverter.ToInt32(b, peHeaderOffset) + linkerTimestampOffset));
            dt = TimeZoneInfo.ConvertTimeFromUtc(dt, TimeZoneInfo.Local);
            return dt;
        }
        catch
        {
            return default;
        }
    }

    public static TimeSpan GetUpTime() => DateTime.UtcNow - System.Diagnostics.Process.GetCurrentProcess().StartTime.ToUniversalTime();

    public static string InstalledLocation => AppContext.BaseDirectory;

    public static string GetCurrentFilePath([CallerFilePath] string path = null) => path;

    public static string GetRelativeFilePath(string relativePath, [CallerFilePath] string path = null) =>
        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), relativePath));
}
