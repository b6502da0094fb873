/*
 * Base class for the platform file helpers. It adds up folder sizes and copies files with progress
 * reports, while each subclass supplies the link operations. DirectorySize asks the subclass
 * whether a path is a link and where it points, so dangling links are skipped. CopyFile overlaps
 * reading and writing by alternating two buffers, and it waits for a buffer's pending write before
 * reading into that buffer again.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace IxtaNia.Install.IO
{
    internal abstract class FileSystem
    {
        public long DirectorySize(string dir)
        {
            // A link whose target is null or missing yields 0 instead of being enumerated. A live
            // link falls through and is enumerated like any folder.
            if (this.IsLinkedDirectory(dir))
            {
                var target = this.GetLinkedDirectoryTarget(dir);
                if (target == null || !Directory.Exists(target))
                {
                    return 0;
                }
            }
            
            // Return size of directory by adding up all files
            var directory = new DirectoryInfo(dir);
            // Adds up the files in every subfolder, so a folder holding no files sums to 0.
            return directory.EnumerateFiles("*.*", SearchOption.AllDirectories).Sum(f => f.Length);
        }

        public void CopyFile(string source, string target, bool overwrite, IProgress<CopyProgress> progress = null)
        {
            source = Path.GetFullPath(source);
            target = Path.GetFullPath(target);
            // Without overwrite, an existing file or folder at the target is refused before either
            // stream is opened.
            if (!overwrite)
            {
                if (File.Exists(target) || Directory.Exists(target))
                {
                    throw new IOException(target + " already exists");
                }
            }

            // File.OpenWrite opens an existing file without truncating it, so the SetLength call
            // below also trims a longer old target to the source length.
            using (var sourceStream = File.OpenRead(source))
            using (var targetStream = File.OpenWrite(target))
            {
                // We use two buffers, this allow us to read and write at the same time
                var buffer = new byte[1024 * 1024];
                var oddBuffer = new byte[1024 * 1024];
                var useOddBuffer = false;
                Task writeTask = null;

                // By setting the length first, the writes will be much more efficient
                targetStream.SetLength(sourceStream.Length);

                long copied = 0;
                // Example: a 2.5 MiB source is read as 1 MiB, 1 MiB and 0.5 MiB, with progress
                // reported at 0, 1 MiB and 2 MiB.
                while (copied < sourceStream.Length)
                {
                    progress?.Report(new CopyProgress(copied, sourceStream.Length));

                    // Read into buffer
                    var read = sourceStream.Read(useOddBuffer ? oddBuffer : buffer, 0, buffer.Length);

                    // Wait for the last page to be written
                    writeTask?.Wait();

                    // Write the page we've just read
                    writeTask = targetStream.WriteAsync(useOddBuffer ? oddBuffer : buffer, 0, read);

                    // Switch buffers
                    useOddBuffer = !useOddBuffer;
                    // The buffer read next was last written two iterations ago, and the Wait in
                    // the previous iteration already finished that write, so its data is never
                    // overwritten while still in flight.
                    copied += read;
                }

                // Wait until all data has finished writing
                writeTask?.Wait();
            }
        }

        public abstract void CreateLinkedDirectory(string link, string target, bool overwrite);

        public abstract string GetLinkedDirectoryTarget(string link);

        public abstract void CreateLinkedFile(string link, string target, bool overwrite);

        public abstract bool IsLinkedDirectory(string path);

        public abstract bool DeleteLinkedDirectory(string path);
    }
}
