/*
 * Reports the installed executable for this configuration by following the Modules link in the
 * runtime folder to its versioned directory, whose name becomes the version.
 */
using System.IO;

namespace IxtaNia.Install
{
  public class PerformanceStudioInstallation : Installation
  {
    private string ModulesFolderName => "Modules";

    public string ModulesFolderPath => Path.Combine(RuntimePath, ModulesFolderName);

    public PerformanceStudioInstallation(string installPath = null) : base(InstallationConfig.PerformanceStudio, installPath)
    {
    }

    /// <summary>
    /// Each missing piece yields null. The version is the name of the link target's parent, e.g. a
    /// target .../2.1.0/Modules gives path .../2.1.0 and version 2.1.0.
    /// </summary>
    public override InstalledResource GetExecutable()
    {
      if (!File.Exists(ExecutablePath))
      {
        return null;
      }

      if (!Directory.Exists(ModulesFolderPath))
      {
        return null;
      }

      var target = FileSystem.GetLinkedDirectoryTarget(ModulesFolderPath);
      if (target == null)
      {
        return null;
      }

      if (!Directory.Exists(target))
      {
        return null;
      }

      var path = Path.GetDirectoryName(target);
      if (path == null)
      {
        return null;
      }

      var version = Path.GetFileName(path);
      return new InstalledResource
      {
        Identifier = Config.ExecutableIdentifier,
        Type = Config.ExecutableType,
        Version = version,
        Path = path,
        Size = FileSystem.DirectorySize(path)
      };
    }
  }
}
