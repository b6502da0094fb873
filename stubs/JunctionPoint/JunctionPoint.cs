/*
 * Stand-in for the NTFS junction helper that WindowsFileSystem uses (Windows only; on Linux,
 * Platform picks LinuxFileSystem). It creates junctions with "mklink /J", reads their target
 * through FileSystemInfo.LinkTarget, and deletes them without touching the target's contents.
 */
using System.Diagnostics;
using System.IO;

namespace IxtaNia.Install.IO
{
    internal static class JunctionPoint
    {
        public static bool Exists(string path)
        {
            var directory = new DirectoryInfo(path);
            return directory.Exists && directory.Attributes.HasFlag(FileAttributes.ReparsePoint) && directory.LinkTarget != null;
        }

        public static string GetTarget(string path)
        {
            return new DirectoryInfo(path).LinkTarget;
        }

        public static void Create(string link, string target, bool overwrite)
        {
            target = Path.GetFullPath(target);
            if (!Directory.Exists(target))
            {
                throw new IOException("Target path does not exist or is not a directory.");
            }

            if (Directory.Exists(link))
            {
                if (!overwrite)
                {
                    throw new IOException("Directory already exists and overwrite parameter is false.");
                }

                Directory.Delete(link);
            }

            var startInfo = new ProcessStartInfo("cmd.exe") { UseShellExecute = false, CreateNoWindow = true, RedirectStandardError = true };
            foreach (var argument in new[] { "/c", "mklink", "/J", Path.GetFullPath(link), target })
            {
                startInfo.ArgumentList.Add(argument);
            }

            using (var process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new IOException($"Could not link {link} to {target}: {error}");
                }
            }
        }

        public static void Delete(string path)
        {
            // Deleting a junction without recursion removes the link, not the folder it points at.
            Directory.Delete(path);
        }
    }
}
