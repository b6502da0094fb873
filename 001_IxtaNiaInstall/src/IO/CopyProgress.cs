/*
 * An immutable snapshot of a copy's progress. FileSystem.CopyFile reports one before each chunk is
 * read, so the last report comes before the final chunk is copied.
 */
namespace IxtaNia.Install.IO
{
    public class CopyProgress
    {
        /// <summary>
        /// Contructor.
        /// </summary>
        public CopyProgress(long bytesCopied, long totalBytesToCopy)
        {
            this.BytesCopied = bytesCopied;
            this.TotalBytesToCopy = totalBytesToCopy;
        }

        /// <summary>
        /// Returns the total number of bytes to be copied.
        /// </summary>
        public long TotalBytesToCopy { get; }

        /// <summary>
        /// Returns the number of bytes copied so far.
        /// </summary>
        public long BytesCopied { get; }
    }
}
