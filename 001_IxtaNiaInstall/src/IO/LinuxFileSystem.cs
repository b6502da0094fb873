/*
 * Linux implementation on Mono.Unix. Directory links are symbolic links and file links are hard
 * links. Any path whose entry is a symbolic link counts as a linked directory, whatever it points
 * at, and the target read back is the path stored in the link, taken from the link's folder when
 * it is relative.
 */
using Mono.Unix;
using System.IO;

namespace IxtaNia.Install.IO
{
    internal class LinuxFileSystem : FileSystem
    {
        public override void CreateLinkedDirectory(string link, string target, bool overwrite)
        {
            // Resolving the target first means the link stores an absolute path, so the link
            // resolves the same way wherever it sits.
            target = Path.GetFullPath(target);
            if(!Directory.Exists(target))
            {
                throw new IOException("Target path does not exist or is not a directory.");
            }

            if (Directory.Exists(link))
            {
                if(!overwrite)
                {
                    throw new IOException("Directory already exists and overwrite parameter is false.");
                }
                // Directory.Delete without recursion removes an existing link or an empty folder.
                // A folder with contents makes it throw, and no link is then created.
                Directory.Delete(link);
            }

            UnixFileSystemInfo.GetFileSystemEntry(target).CreateSymbolicLink(link);
        }

        public override void CreateLinkedFile(string link, string target, bool overwrite)
        {
            if (File.Exists(link))
            {
                if (!overwrite)
                {
                    throw new IOException("File already exists and overwrite parameter is false.");
                }
                File.Delete(link);
            }

            // Creates a hard link, so the target must be an existing file on the same filesystem
            // as the link.
            UnixFileSystemInfo.GetFileSystemEntry(target).CreateLink(link);
        }

        public override string GetLinkedDirectoryTarget(string link)
        {
            var fsEntry = UnixFileSystemInfo.GetFileSystemEntry(link);
            // Any other kind of entry gives null.
            if (fsEntry is UnixSymbolicLinkInfo symLinkInfo)
            {
                return Path.Combine(Path.GetDirectoryName(link), symLinkInfo.ContentsPath);
            }
            return null;
        }

        public override bool IsLinkedDirectory(string path)
        {
            var fsEntry = UnixFileSystemInfo.GetFileSystemEntry(path);
            return fsEntry is UnixSymbolicLinkInfo;
        }

        public override bool DeleteLinkedDirectory(string path)
        {
            if (!this.IsLinkedDirectory(path))
            {
                return false;
            }

            // Delete the link
            Directory.Delete(path);
            return true;
        }

    }
}
