/*
 * Keeps courses for a Unity installation in one Courses folder under the install root, which the
 * executable's data folder reaches through a StreamingAssets/Courses link when the config lists
 * course types. Initialize migrates or prunes that folder, InstallExecutable makes the link, and
 * GetCourses reads through it. CheckForUpdates compares the newest available resources with the
 * installed ones. Install handles course types here and otherwise defers to the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SyvaTro.Api.Data;
using SyvaTro.Api.Range.Abstractions.Models.License;

namespace IxtaNia.Install
{
  public class IxtaNiaInstallation : UnityInstallation
  {
    private string CoursesPath { get; }

    public IxtaNiaInstallation(InstallationConfig config, string installPath = null) : base(config, installPath)
    {
      CoursesPath = Path.Combine(InstallPath, "Courses");
    }

    protected override void Initialize()
    {
      base.Initialize();

      // Courses kept in the old data-folder location are moved to the shared folder; otherwise an
      // empty one is created.
      if (!Directory.Exists(CoursesPath))
      {
        var legacyCoursesPath = Path.Combine(DataFolderPath, "StreamingAssets", "Courses");
        if (Directory.Exists(legacyCoursesPath))
        {
          MoveDirectory(legacyCoursesPath, CoursesPath);
        }
        else
        {
          Directory.CreateDirectory(CoursesPath);
        }
      }
      else
      {
        // Linked entries whose target is gone are deleted, so they are not listed as courses.
        foreach (var courseLinkPath in SafeEnumerateDirectories(CoursesPath))
        {
          if (FileSystem.IsLinkedDirectory(courseLinkPath) && !Directory.Exists(FileSystem.GetLinkedDirectoryTarget(courseLinkPath)))
          {
            DeleteDirectory(courseLinkPath);
          }
        }
      }
    }

    protected override void InstallExecutable(StagedUpdate stagedUpdate)
    {
      base.InstallExecutable(stagedUpdate);

      // Linking the data folder's course path to CoursesPath lets every executable version read
      // the same courses; without course types it is a plain empty folder.
      var courseStreamingAssetsPath = Path.Combine(DataFolderPath, "StreamingAssets", "Courses");
      if (this.Config.CourseTypes.Any())
      {
        FileSystem.CreateLinkedDirectory(courseStreamingAssetsPath, CoursesPath, true);
      }
      else
      {
        Directory.CreateDirectory(courseStreamingAssetsPath);
      }
    }

    /// <summary>
    /// Reads through the data folder's link when it exists, else straight from CoursesPath; the
    /// list is empty when there are no course types.
    /// </summary>
    public IReadOnlyList<InstalledResource> GetCourses()
    {
      if (!this.Config.CourseTypes.Any())
      {
        return Array.Empty<InstalledResource>();
      }

      var courseStreamingAssetsPath = Path.Combine(DataFolderPath, "StreamingAssets", "Courses");
      if (Directory.Exists(courseStreamingAssetsPath))
      {
        return this.GetCourses(courseStreamingAssetsPath);
      }

      if (Directory.Exists(CoursesPath))
      {
        return this.GetCourses(CoursesPath);
      }

      return Array.Empty<InstalledResource>();
    }

    /// <summary>
    /// GetInstalledVersion wins. Otherwise the folder counts as a course of the first course type
    /// only if it holds files named after itself, e.g. Courses/Foo needs Foo.description and
    /// Foo.unity3d; if not, the result is null.
    /// </summary>
    protected InstalledResource GetCourse(string link)
    {
      var course = GetInstalledVersion(link);
      if (course != null)
      {
        return course;
      }

      var resource = GetResource(link, this.Config.CourseTypes[0]);
      if (resource == null)
      {
        return null;
      }

      course = new InstalledResource(resource);
      if (!File.Exists(course.GetDescriptionPath()) || !File.Exists(course.GetUnity3DPath()))
      {
        return null;
      }

      return course;
    }

    public IReadOnlyList<InstalledResource> GetCourses(string folderPath)
    {
      return SafeEnumerateDirectories(folderPath).Select(GetCourse).Where(x => x != null).OrderBy(x => x.Identifier).ToArray();
    }

    public IReadOnlyList<Resource> CheckForUpdates(IEnumerable<Resource> resources, UpdateKind updateKind = UpdateKind.All)
    {
      // Takes the newest version per identifier: versions sort descending within each identifier,
      // so g.First() is the highest, e.g. 1.10.0 over 1.2.0. Executables sort first because false
      // orders before true.
      var availableUpdates = resources
          .Where(r => ResourcePlatform.IsSupported(r) 
            && ((updateKind.HasFlag(UpdateKind.Executable) && r.Type == this.Config.ExecutableType)
              || (updateKind.HasFlag(UpdateKind.Courses) && this.Config.CourseTypes.Contains(r.Type))))
          .OrderBy(r => r.Type != this.Config.ExecutableType)
          .ThenBy(r => r.Identifier)
          .ThenByDescending(r => SemanticVersion.Parse(r.Version))
          .GroupBy(r => r.Identifier)
          .Select(g => g.First());

      var correspondingInstalls = new List<InstalledResource>();
      if (updateKind.HasFlag(UpdateKind.Executable))
      {
        var executable = GetExecutable();
        if (executable != null)
        {
          correspondingInstalls.Add(executable);
        }
      }

      if (updateKind.HasFlag(UpdateKind.Courses))
      {
        correspondingInstalls.AddRange(GetCourses());
      }

      // The selector keeps an available resource only when its version differs from the installed
      // one. Installed 1.2.0 and available 1.3.0 yields 1.3.0, equal versions yield null, and an
      // install with nothing available yields null because u is null.
      var finalUpdates = availableUpdates
        .FullOuterJoin(correspondingInstalls, u => u.Identifier, c => c.Identifier, (u, c) => c?.Version != u?.Version ? u : null)
        .Where(r => r != null)
        .DistinctBy(x => (x.Identifier, x.Version))
        .ToArray();

      return finalUpdates;
    }

    public override async Task<InstalledResource> Install(StagedUpdate stagedUpdate)
    {
      if (this.Config.CourseTypes.Contains(stagedUpdate.Type))
      {
        var installPath = Path.Combine(CoursesPath, stagedUpdate.GetUnity3DName());

        if (await InstallLink(installPath, stagedUpdate))
        {
          // After a successful link, other folders of the same course are deleted. The prefix
          // pattern can also match other identifiers, so GetCourse confirms the identifier before
          // each deletion.
          foreach (var directory in SafeEnumerateDirectories(CoursesPath, $"{stagedUpdate.Identifier}*"))
          {
            if (directory != installPath && GetCourse(directory)?.Identifier == stagedUpdate.Identifier)
            {
              DeleteDirectory(directory);
            }
          }
        }

        return GetCourse(installPath);
      }

      return await base.Install(stagedUpdate);
    }

    public override void UnInstall(StagedUpdate stagedUpdate)
    {
      if (this.Config.CourseTypes.Contains(stagedUpdate.Type))
      {
        // Removes only the exact identifier and version; base.UnInstall still runs for courses
        // too.
        var installed = GetCourses().FirstOrDefault(c => c.Identifier == stagedUpdate.Identifier && c.Version == stagedUpdate.Version);
        if (installed != null)
        {
          Remove(installed);
        }
      }

      base.UnInstall(stagedUpdate);
    }
  }
}
