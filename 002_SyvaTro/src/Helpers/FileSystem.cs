/*
 * Copies and moves files under a chosen conflict policy, creates the destination folder first, and
 * formats byte counts through the Windows shell API. Every copy and move settles the destination
 * name before touching the disk: KeepBoth picks a numbered free name via
 * PathHelper.EnsureAvailable, KeepExisting skips the copy, and Overwrite replaces the target. The
 * FileInfo overloads wrap the same logic, and MoveTo updates the given FileInfo in place and
 * returns it.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace SyvaTro.Helpers
{
    public static class FileSystem
    {
        /// <summary>
        /// StrFormatByteSize writes a short readable size, in units such as KB or MB, into the
        /// caller's buffer; its return value is not used here.
        /// </summary>
        [DllImport("Shlwapi.dll", CharSet = CharSet.Auto)]
        private static extern long StrFormatByteSize(
            long fileSize,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder buffer,
            int bufferSize);


        /// <summary>
        /// Copies the file to the new destination, optionally overwriting the file
        /// or keeping the copy.
        /// </summary>
        /// <param name="file">The file to copy.</param>
        /// <param name="destFileName">The destination path.</param>
        /// <returns>The new <see cref="FileInfo"/></returns>
        public static FileInfo CopyTo(this FileInfo file, string destFileName, FileCopyMode mode) => 
            new FileInfo(Copy(file.FullName, destFileName, mode));

        /// <summary>
        /// Copies the file to the new destination, optionally overwriting the file
        /// or keeping the copy.
        /// </summary>
        /// <param name="sourceFileName">The source file.</param>
        /// <param name="destFileName">The destination path.</param>
        /// <returns>The absolute path of the resulting file.</returns>
        public static string Copy(string sourceFileName, string destFileName, FileCopyMode mode)
        {
            // Only Overwrite lets File.Copy replace a target. In the other modes the target was
            // free when checked, and if it appears afterwards File.Copy throws.
            var overwrite = false;
            switch (mode)
            {
                case FileCopyMode.KeepBoth:
                    // Only this branch makes the returned path absolute, because EnsureAvailable
                    // works on the full path; the other modes return destFileName as it was
                    // passed.
                    destFileName = PathHelper.EnsureAvailable(destFileName);
                    break;
                case FileCopyMode.KeepExisting:
                    // An existing target counts as done: nothing is copied and its path is
                    // returned, even if its content differs from the source.
                    if (File.Exists(destFileName))
                        return destFileName;
                    break;
                case FileCopyMode.Overwrite:
                    overwrite = true;
                    break;
                default:
                    // Undefined values, such as an integer cast to the enum, are rejected before
                    // any disk access.
                    throw new InvalidEnumArgumentException(nameof(mode), (int)mode, typeof(FileCopyMode));
            }

            // Create destinations directory
            PathHelper.EnsureDirectoryExists(Path.GetDirectoryName(Path.GetFullPath(destFileName)));

            // Do the actual copy
            File.Copy(sourceFileName, destFileName, overwrite);
            return destFileName;
        }

        /// <summary>
        /// Moves a file, optionally overwriting the file or keeping
        /// the original file.
        /// </summary>
        /// <param name="file">The file to move</param>
        /// <param name="destFileName">The destination path.</param>
        /// <returns>The new <see cref="FileInfo"/>.</returns>
        public static FileInfo MoveTo(this FileInfo file, string destFileName, FileMoveMode mode)
        {
            switch (mode)
            {
                case FileMoveMode.KeepBoth:
                    destFileName = PathHelper.EnsureAvailable(destFileName);
                    break;
                case FileMoveMode.Overwrite:
                    // The move itself replaces an existing target, so it is kept if the move fails.
                    break;
                default:
                    throw new InvalidEnumArgumentException(nameof(mode), (int)mode, typeof(FileMoveMode));
            }

            // Create destinations directory
            PathHelper.EnsureDirectoryExists(Path.GetDirectoryName(Path.GetFullPath(destFileName)));

            // Do the actual move
            file.MoveTo(destFileName, mode == FileMoveMode.Overwrite);
            // FileInfo.MoveTo repoints the instance to its new location, so the same object is
            // returned, now describing the moved file.
            return file;
        }

        /// <summary>
        /// Moves a file, optionally overwriting the file or keeping the
        /// original file.
        /// </summary>
        /// <param name="sourceFileName">The source file.</param>
        /// <param name="destFileName">The destination path.</param>
        /// <returns>The absolute path of the move destination.</returns>
        public static string Move(string sourceFileName, string destFileName, FileMoveMode mode)
        {
            switch (mode)
            {
                case FileMoveMode.KeepBoth:
                    destFileName = PathHelper.EnsureAvailable(destFileName);
                    break;
                case FileMoveMode.Overwrite:
                    // As in MoveTo, the move itself replaces an existing target.
                    break;
                default:
                    throw new InvalidEnumArgumentException(nameof(mode), (int)mode, typeof(FileMoveMode));
            }

            // Create destinations directory
            PathHelper.EnsureDirectoryExists(Path.GetDirectoryName(Path.GetFullPath(destFileName)));

            // Do the actual move
            File.Move(sourceFileName, destFileName, mode == FileMoveMode.Overwrite);
            // In KeepBoth this is the numbered full path; in Overwrite it is the name as passed,
            // which may be relative.
            return destFileName;
        }
        
        public static string FormatFileSize(long size)
        {
            var builder = new StringBuilder(100);
            // The buffer's capacity is passed so the API does not write past it.
            StrFormatByteSize(size, builder, builder.Capacity);
            return builder.ToString();
        }
    }
}
