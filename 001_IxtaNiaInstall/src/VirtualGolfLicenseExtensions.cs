/*
 * Builds course file paths from a folder's own name and finds the course name in a staged update.
 */
using System.IO;
using System.Linq;

namespace IxtaNia.Install
{
  public static class VirtualGolfLicenseExtensions
  {
    public static string GetDescriptionPath(this InstalledResource resource)
    {
      return Path.Combine(resource.Path, Path.GetFileName(resource.Path) + ".description");
    }

    public static string GetUnity3DPath(this InstalledResource resource)
    {
      return Path.Combine(resource.Path, Path.GetFileName(resource.Path) + ".unity3d");
    }

    public static string GetUnity3DName(this StagedUpdate update)
    {
      // Takes the first .unity3d file that GetFiles returns, without its extension, or null if
      // there is none.
      return Directory.GetFiles(update.Path, "*.unity3d").Select(Path.GetFileNameWithoutExtension).FirstOrDefault();
    }
  }
}
