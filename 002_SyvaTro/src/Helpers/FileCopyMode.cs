namespace SyvaTro.Helpers
{
    /// <summary>
    /// What FileSystem.Copy does when the destination file exists.
    /// </summary>
    public enum FileCopyMode
    {
        KeepBoth,
        KeepExisting,
        Overwrite
    }
}
