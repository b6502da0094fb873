/*
 * Locates a Unity player installation: the data folder sits beside the executable and is a link to
 * a versioned directory, from which GetExecutable reads the version.
 */
using System.IO;

namespace IxtaNia.Install
{
  public class UnityInstallation : Installation
  {
    /// <summary>
    /// E.g. Game.exe gives Game_Data.
    /// </summary>
    public string DataFolderName => Path.GetFileNameWithoutExtension(Config.ExecutableName) + "_Data";

    public string DataFolderPath => Path.Combine(RuntimePath, DataFolderName);

    /// <summary>
    /// A null installPath falls back to the config default, both for the install root and for the
    /// staging folder root/staging/ExecutableIdentifier.
    /// </summary>
    public UnityInstallation(InstallationConfig config, string installPath = null) : base(config,
      installPath ?? config.DefaultInstallPath, Path.Combine(installPath ?? config.DefaultInstallPath, "staging", config.ExecutableIdentifier))
    {
    }

    /// <summary>
    /// Returns null unless the executable, the data-folder link and its target all exist; the
    /// version is the name of the target's parent folder.
    /// </summary>
    public override InstalledResource GetExecutable()
    {
      if (!File.Exists(ExecutablePath))
      {
        return null;
      }

      if (!Directory.Exists(DataFolderPath))
      {
        return null;
      }

      var target = FileSystem.GetLinkedDirectoryTarget(DataFolderPath);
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
