/*
 * Immutable snapshot of how many bytes are staged out of the total to stage.
 */
namespace IxtaNia.Install
{
  public class StagingProgress
  {
    public StagingProgress(long stagedBytes, long totalBytesToStage)
    {
      StagedBytes = stagedBytes;
      TotalBytesToStage = totalBytesToStage;
    }

    public long StagedBytes { get; }
    public long TotalBytesToStage { get; }
  }
}
