/*
 * Installer file helpers: copying single files and directory trees through the Win32 CopyFileEx
 * call with progress and cancellation, extracting zip archives with path containment checks, and
 * writing a stream to disk with overlapping reads and writes. CopyDirectory hands CopyFile a
 * callback that turns per-file byte counts into a running total for the whole tree.
 * CopyProgressData adapts that managed callback to the native progress routine signature.
 * ExtractZip writes each entry through WriteFile, which removes a partial target through
 * TryDeleteFile when writing fails. Both CopyDirectory and ExtractZip report progress as
 * OperationProgress byte counts against a precomputed total.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using SharpCompress.Archives.Zip;
using SyvaTro.Helpers;
using SyvaTro.VirtualGolfInstaller.Model;
using static SyvaTro.VirtualGolfInstaller.FileRoutines.CopyFileCallbackAction;
using static SyvaTro.VirtualGolfInstaller.FileRoutines.CopyFileOptions;

namespace SyvaTro.VirtualGolfInstaller;

public static class FileRoutines
{
    /// <summary>
    /// Carries the FileInfo pair and caller state that the native progress routine never receives,
    /// so the managed callback can be called with them.
    /// </summary>
    private class CopyProgressData
    {
        private readonly FileInfo _source;
        private readonly FileInfo _destination;
        private readonly CopyFileCallback _callback;
        private readonly object _state;

        public CopyProgressData(
            FileInfo source, FileInfo destination,
            CopyFileCallback callback, object state)
        {
            _source = source;
            _destination = destination;
            _callback = callback;
            _state = state;
        }

        /// <summary>
        /// Drops the per-stream counts and handles and forwards only whole-file totals. The
        /// returned action's numeric value becomes the routine's result for CopyFileEx.
        /// </summary>
        public int CallbackHandler(
            long totalFileSize, long totalBytesTransferred,
            long streamSize, long streamBytesTransferred,
            int streamNumber, int callbackReason,
            nint sourceFile, nint destinationFile, nint data)
        {
            return (int)_callback(
                _source, _destination, _state,
                totalFileSize, totalBytesTransferred);
        }
    }

    public delegate CopyFileCallbackAction CopyFileCallback(
        FileInfo source, FileInfo destination, object state,
        long totalFileSize, long totalBytesTransferred);

    /// <summary>
    /// Values 0 to 3 match the Win32 PROGRESS_CONTINUE, PROGRESS_CANCEL, PROGRESS_STOP and
    /// PROGRESS_QUIET codes, so the int cast in CallbackHandler passes them through unchanged.
    /// </summary>
    public enum CopyFileCallbackAction
    {
        Continue = 0,

        Cancel = 1,

        Stop = 2,

        Quiet = 3
    }

    /// <summary>
    /// Values match the CopyFileEx COPY_FILE_* flags. All is 1|2|8 = 11 and is the mask that
    /// CopyFile checks options against.
    /// </summary>
    [Flags]
    public enum CopyFileOptions
    {
        None = 0,

        FailIfDestinationExists = 1,

        Restartable = 2,

        AllowDecryptedDestination = 8,

        All = FailIfDestinationExists | Restartable | AllowDecryptedDestination
    }

    // https://learn.microsoft.com/en-us/windows/win32/api/winbase/nc-winbase-lpproc_progress_routine
    private delegate int CopyProgressRoutine(
        long totalFileSize, long totalBytesTransferred,
        long streamSize, long streamBytesTransferred,
        int streamNumber, int callbackReason,
        nint sourceFile, nint destinationFile, nint data);

    // https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-copyfileex
    [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern bool CopyFileEx(
        string lpExistingFileName,
        string lpNewFileName,
        CopyProgressRoutine lpProgressRoutine,
        nint lpData,
        ref bool pbCancel,
        int dwCopyFlags);

    /// <summary>
    /// Size is the sum of uncompressed entry sizes, for example 100 + 250 = 350. Any exception
    /// while probing or opening is logged and reported as false with size 0.
    /// </summary>
    public static bool IsZipFile(string path, out long size)
    {
        size = 0;
        try
        {
            if (!ZipArchive.IsZipFile(path)) return false;
            using var archive = ZipArchive.Open(path);
            size = archive.Entries.Sum(e => e.Size);
            return true;
        }
        catch
        {
            Log.LogWarning("{path} is not a valid zip file", path);
            return false;
        }
    }

    private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Copies every file at any depth into the same relative path below destination. Only files are
    /// enumerated, so empty subdirectories are not recreated. A missing source throws
    /// DirectoryNotFoundException.
    /// </summary>
    public static void CopyDirectory(
        string source, string destination, IProgress<OperationProgress> progress = null, CancellationToken token = default)
    {
        var sourceDirectory = new DirectoryInfo(source);

        if (!sourceDirectory.Exists)
            throw new DirectoryNotFoundException("Source directory not found: " + source);

        Log.LogDebug("Copying {path} to {destination}", source, destination);
        Directory.CreateDirectory(destination);

        var files = sourceDirectory.GetFiles("*", SearchOption.AllDirectories);
        var copied = 0L;
        // Summed up front so progress covers the whole tree rather than one file at a time.
        var total = files.Sum(static f => f.Length);

        foreach (var file in files)
        {
            var fileInfo = new FileInfo(Path.Combine(destination, Path.GetRelativePath(sourceDirectory.FullName, file.FullName)));
            fileInfo.Directory!.Create();
            // The callback reports a cumulative count for the current file, so only the delta is
            // added. For example, reports of 4 MB and then 10 MB add 4 and then 6 to copied.
            var bytesCopied = 0L;
            CopyFile(file, fileInfo, None, (_, _, _, _, transferred) =>
            {
                copied += transferred - bytesCopied;
                bytesCopied = transferred;
                progress?.Report(new OperationProgress(copied, total));
                // Returning Cancel makes CopyFileEx abort and return failure, which CopyFile
                // raises as an IOException.
                return token.IsCancellationRequested ? Cancel : Continue;
            });

            // Checked between files as well, so cancellation seen after a file has finished stops
            // the loop before the next one starts.
            if (token.IsCancellationRequested)
                return;
        }
    }

    public static void ExtractZip(
        string source, string destination, IProgress<OperationProgress> progress = null, CancellationToken token = default)
    {
        if (destination == null)
            throw new ArgumentNullException(nameof(destination));

        Log.LogDebug("Extracting {path} to {destination}", source, destination);
        using var archive = ZipArchive.Open(source);
        var completed = 0L;
        // The uncompressed total of all entries serves as the denominator for every progress
        // report.
        var bytesToCopy = archive.TotalUncompressSize;
        Directory.CreateDirectory(destination);
        // The trailing separator keeps a sibling such as "C:\outside\a" from passing a prefix test
        // against "C:\out".
        var destinationRoot = Path.GetFullPath(destination);
        if (!Path.EndsInDirectorySeparator(destinationRoot))
            destinationRoot += Path.DirectorySeparatorChar;
        // Directory entries are skipped; folders are created from each file entry's own path
        // instead.
        foreach (var entry in archive.Entries.Where(entry => !entry.IsDirectory))
        {
            // Throws OperationCanceledException between entries, unlike CopyDirectory, which
            // returns quietly.
            token.ThrowIfCancellationRequested();
            var entryProgress = 0L;
            var filename = Path.GetFileName(entry.Key);

            var directoryName = Path.GetDirectoryName(entry.Key) ?? string.Empty;
            var destinationPath = Path.GetFullPath(Path.Combine(destination, directoryName));
            var fullPath = Path.GetFullPath(Path.Combine(destinationPath, filename));
            // Rejects entries that resolve outside the destination before anything is written. For
            // example, key "../a.txt" resolves to the destination's parent and throws an
            // IOException.
            if (!IsUnderDirectory(destinationPath, destinationRoot) ||
                !fullPath.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Archive entry " + entry.Key + " is outside of " + destination);
            Directory.CreateDirectory(destinationPath);

            using var entryStream = entry.OpenEntryStream();
            // Existing files are overwritten. entry.Size is passed as the length, so WriteFile
            // does not read the entry stream's Length.
            WriteFile(entryStream, fullPath, true, new DirectProgress<IxtaNia.Install.IO.CopyProgress>(copyProgress =>
            {
                entryProgress = copyProgress.BytesCopied;
                progress?.Report(new OperationProgress(completed + entryProgress, bytesToCopy));
            }), entry.Size);

            // Advancing by the entry's declared size makes the next entry's reports start where
            // this one ended.
            completed += entry.Size;
        }
    }

    /// <summary>
    /// The separator is appended so that a path equal to the root counts as inside it: "C:\out"
    /// becomes "C:\out\", which starts with the root "C:\out\".
    /// </summary>
    private static bool IsUnderDirectory(string path, string root)
    {
        if (!Path.EndsInDirectorySeparator(path))
            path += Path.DirectorySeparatorChar;
        return path.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Copies exactly streamLength bytes into target. On any failure while writing, it deletes the
    /// partial file and rethrows.
    /// </summary>
    public static void WriteFile(Stream source, string target, bool overwrite, IProgress<IxtaNia.Install.IO.CopyProgress> progress = null, long? length = null)
    {
        target = Path.GetFullPath(target);
        // This check sits outside the try, so a pre-existing target that blocks the write is not
        // deleted by the catch below.
        if (!overwrite && (File.Exists(target) || Directory.Exists(target))) throw new IOException(target + " already exists");

        try
        {
            using (var targetStream = File.OpenWrite(target))
            {
                const int bufferSize = 1_048_576;
                var frontBuffer = new byte[bufferSize];
                var backBuffer = new byte[bufferSize];
                var flip = false;
                Task currentWriter = null;
                int bytesRead;
                var streamLength = length ?? source.Length;
                // Presizes the file to the expected length before any data is written.
                targetStream.SetLength(streamLength);
                // Double buffering: each pass reads into one buffer while the previous buffer's
                // write may still be running, then swaps. The buffer being refilled is always the
                // one whose write was awaited in the pass before.
                for (long counter = 0; counter < streamLength; counter += bytesRead)
                {
                    progress?.Report(new IxtaNia.Install.IO.CopyProgress(counter, streamLength));
                    bytesRead = source.Read(flip ? frontBuffer : backBuffer, 0, bufferSize);
                    // Keeps at most one write outstanding, so a buffer is never refilled while it
                    // is still being written.
                    currentWriter?.Wait();
                    currentWriter = targetStream.WriteAsync(flip ? frontBuffer : backBuffer, 0, bytesRead);
                    flip = !flip;
                }

                // Waits for the last pending write, then Flush(true) pushes the data through to
                // the disk, not just the OS cache.
                currentWriter?.Wait();
                targetStream.Flush(true);
            }
        }
        catch
        {
            // Removes the partial file so a failed write leaves no truncated target behind; the
            // original exception still propagates.
            Log.LogWarning("Failed to complete writing of {path}. Will delete", target);
            TryDeleteFile(target);
            throw;
        }
    }

    /// <summary>
    /// Returns true when the file was deleted or did not exist. Returns false, after logging, when
    /// deletion throws.
    /// </summary>
    public static bool TryDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
            return true;
        }
        catch (Exception e)
        {
            Log.LogWarning(e, "Failed to delete {path}", path);
        }

        return false;
    }

    /// <summary>
    /// These shorter overloads fill in None, a null callback and null state, then defer to the full
    /// CopyFile.
    /// </summary>
    public static void CopyFile(FileInfo source, FileInfo destination) =>
        CopyFile(source, destination, None);

    public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options) =>
        CopyFile(source, destination, options, null);

    public static void CopyFile(
        FileInfo source, FileInfo destination, CopyFileOptions options,
        CopyFileCallback callback) =>
        CopyFile(source, destination, options, callback, null);

    public static void CopyFile(
        FileInfo source, FileInfo destination, CopyFileOptions options,
        CopyFileCallback callback, object state)
    {
        if (source == null) throw new ArgumentNullException(nameof(source));
        if (destination == null) throw new ArgumentNullException(nameof(destination));
        // Rejects bits outside All. For example, 4 & ~11 = 4, so options value 4 throws.
        if ((options & ~All) != 0) throw new ArgumentOutOfRangeException(nameof(options));

        var data = new CopyProgressData(source, destination, callback, state);

        // A null callback passes no progress routine at all, so no per-chunk calls are made.
        CopyProgressRoutine copyProgressHandler = callback == null ? null : data.CallbackHandler;
        // The cancel flag is never set here; a copy can only be stopped through the callback's
        // return value.
        var cancelled = false;

        if (!CopyFileEx(
            source.FullName, destination.FullName, copyProgressHandler,
            IntPtr.Zero, ref cancelled, (int)options))
        {
            // SetLastError on the import lets Win32Exception pick up the error code CopyFileEx
            // left, so its message describes the actual failure.
            throw new IOException(new System.ComponentModel.Win32Exception().Message);
        }
    }
}
