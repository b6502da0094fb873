namespace SyvaTro.Helpers
{
    /// <summary>
    /// What FileSystem.Move and MoveTo do when the destination file exists.
    /// </summary>
    public enum FileMoveMode
    {
        KeepBoth,
        Overwrite
    }
}
