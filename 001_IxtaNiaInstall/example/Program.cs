/*
 * The host's part in a few lines: stage each package zip given on the command line into a
 * Virtual Golf 2 installation, install it, and print what is installed and what could be updated.
 * Usage: dotnet run --project 001_IxtaNiaInstall/example -- <installation folder> <package.zip>...
 */
using System;
using System.IO;
using System.Linq;
using IxtaNia.Install;

if (args.Length < 2)
{
  Console.Error.WriteLine("Usage: Example <installation folder> <package.zip>...");
  return 1;
}

var installation = new VirtualGolf2Installation(Path.GetFullPath(args[0]));
var config = installation.Config;

var resources = args.Skip(1)
  .Select(Path.GetFullPath)
  .Select(path => (path, resource: Installation.GetResource(path)))
  .Select(x => x.resource ?? throw new ArgumentException($"{x.path} is not named <identifier>.<version>.zip"))
  .ToList();

foreach (var resource in resources)
{
  resource.Type = resource.Identifier == config.ExecutableIdentifier ? config.ExecutableType : config.CourseTypes[0];

  var staged = await installation.Stage(resource);
  Console.WriteLine($"Staged {staged.Identifier} {staged.Version} in {staged.Path}");

  var installed = await installation.Install(staged);
  Console.WriteLine($"Installed {installed?.Identifier} {installed?.Version}");
}

var executable = installation.GetExecutable();
Console.WriteLine("Executable: " + (executable is null ? "none" : $"{executable.Identifier} {executable.Version}"));

foreach (var course in installation.GetCourses())
{
  Console.WriteLine($"Course: {course.Identifier} {course.Version} ({course.Size} bytes) at {course.Path}");
}

foreach (var update in installation.CheckForUpdates(resources))
{
  Console.WriteLine($"Update offered: {update.Identifier} {update.Version}");
}

return 0;
