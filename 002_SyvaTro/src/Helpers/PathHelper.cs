/*
 * Path utilities that strip characters the platform forbids in file names, find a free name by
 * numbering duplicates, express a path relative to a folder, create folders on demand, resolve
 * paths against the caller's source file, and rotate a file into numbered backups. FileSystem's
 * copy and move helpers rely on EnsureAvailable and EnsureDirectoryExists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace SyvaTro.Helpers
{
    public static class PathHelper
    {
        public static string SanitizeFileName(string name, string replacement = "_")
        {
            replacement = replacement ?? string.Empty;

            // Escaping lets the invalid characters sit inside a regex character class, and the +
            // turns each run of them into one replacement, so "a<>b" becomes "a_b"; a null
            // replacement simply deletes them.
            var illegal = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            var pattern = string.Format("[{0}]+", illegal);
            var r = new Regex(pattern);

            return r.Replace(name, replacement);
        }
        
        /// <summary>
        /// Ensures that a path name does not exist by appending a counter to it.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns><paramref name="path"/> unless the path exists, in which case, <paramref name="path"/> appended with a counter will be returned.</returns>
        public static string EnsureAvailable(string path) => EnsureAvailable(Path.GetFullPath(path), File.Exists);

        /// <summary>
        /// Ensures that a path name does not exist by appending a counter to it.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="exists">The function used to check whether the path exists.</param>
        /// <returns><paramref name="path"/> unless the path exists, in which case, <paramref name="path"/> appended with a counter will be returned.</returns>
        public static string EnsureAvailable(string path, Func<string, bool> exists)
        {
            var dir = Path.GetDirectoryName(path);
            var fn = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);
            // Numbering starts at 2 and is always built from the original stem, so with a.txt and
            // "a (2).txt" taken the result is "a (3).txt", not "a (2) (2).txt".
            var counter = 2;
            var result = path;
            while (exists(result))
            {
                var fileName = $"{fn} ({counter++}){ext}";
                result = string.IsNullOrEmpty(dir)
                    ? fileName
                    : Path.Combine(dir, fileName);
            }

            return result;
        }

        public static string MakeRelative(string path, string root)
        {
            var file = new Uri(Path.GetFullPath(path));
            // The trailing separator marks the root as a folder; without it, MakeRelativeUri would
            // treat its last segment as a file and the result would climb one level too high.
            var folder = new Uri(Path.GetFullPath(root) + Path.DirectorySeparatorChar);
            var result = folder.MakeRelativeUri(file);
            // Unescaping turns %20 and similar back into characters, but separators stay as
            // forward slashes, e.g. "sub dir/f.txt".
            return Uri.UnescapeDataString(result.OriginalString);
        }

        public static string EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }
        /// <summary>
        /// CallerFilePath fills path with the compile-time source file of the caller, so
        /// relativePath is resolved against that source folder, not the working directory.
        /// </summary>
        public static string GetRelativeFilePath(string relativePath, [CallerFilePath] string path = null) =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), relativePath));

        /// <summary>
        /// Fancy logrotate-style file rotation for any given file.
        /// </summary>
        public static void LogRotate(string path, int maxFiles = 10)
        {
            // Don't do anything if the file does not exist
            if (!File.Exists(path)) return;
            var dir = Path.GetDirectoryName(path);
            var fn = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);

            // Create list, from oldest to newest
            var files = new List<string> { path };
            // The list runs newest first: the live file, then fn.0 up to fn.(maxFiles-1). Each
            // file moves one slot later, e.g. app.log goes to app.0.log.
            files.AddRange(Enumerable.Range(0, maxFiles).Select(i => Path.Combine(dir, fn + "." + i + ext)));

            // Find which files to move for the move
            var moveQueue = new Stack<(string from, string to)>();
            // The walk stops at the first missing slot, so every pushed source exists. If there is
            // no gap, the last pair overwrites fn.(maxFiles-1), which drops the oldest backup.
            for (int i = 0; i < files.Count-1; i++)
            {
                moveQueue.Push((files[i], files[i+1]));
                // Stop when oldest is reached (other files don't have to move)
                if (File.Exists(files[i]) && !File.Exists(files[i + 1]))
                {
                    break;
                }
            }

            // Unwind and move/delete files
            while (moveQueue.Count > 0)
            {
                var (from, to) = moveQueue.Pop();
                // Copying with overwrite and then deleting acts as a move that may replace a full
                // last slot.
                File.Copy(from, to, true);
                File.Delete(from);
            }
        }
    }
}
