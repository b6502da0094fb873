/*
 * Windows implementation. Directory links are junctions handled through JunctionPoint, and file
 * links are hard links made with the Kernel32 CreateHardLink call. Every create step first logs
 * the link and target pair.
 */
using IxtaNia.Install.Logging;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace IxtaNia.Install.IO
{
    internal class WindowsFileSystem : FileSystem
    {
        /// <summary>
        /// SetLastError keeps the Win32 error code so a failure can be raised as a Win32Exception,
        /// and CharSet.Unicode binds the wide-character entry point.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CreateHardLink( string lpFileName, string lpExistingFileName, IntPtr lpSecurityAttributes);

        private static readonly ILog Log = LogProvider.GetCurrentClassLogger();

        public override string GetLinkedDirectoryTarget(string link)
        {
            // A path that is not a junction gives null.
            if (!JunctionPoint.Exists(link)) return null;
            return JunctionPoint.GetTarget(link);
        }

        public override void CreateLinkedDirectory(string link, string target, bool overwrite)
        {
            Log.Info($"Linking {link} to {target}");
            JunctionPoint.Create(link, target, overwrite);
        }

        public override void CreateLinkedFile(string link, string target, bool overwrite)
        {
            Log.Info($"Linking {link} to {target}");
            // Only an existing file is deleted first. A folder at the link path is not handled
            // here and fails inside CreateHardLink.
            if (File.Exists(link))
            {
                if (!overwrite)
                {
                    throw new IOException("File already exists and overwrite parameter is false.");
                }
                File.Delete(link);
            }

            // Create hardlink
            if (!CreateHardLink(link, target, IntPtr.Zero))
            {
                // CreateHardLink takes the new link's name first and the existing file second. On
                // failure, the saved error code becomes the exception.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        public override bool IsLinkedDirectory(string path)
        {
            return JunctionPoint.Exists(path);
        }

        public override bool DeleteLinkedDirectory(string path)
        {
            // Paths that are not junctions are left alone and give false.
            if (!this.IsLinkedDirectory(path))
            {
                return false;
            }

            // Delete the link
            JunctionPoint.Delete(path);
            return true;
        }
    }
}
