/*
 * Progress as a done count out of a total, in files or bytes.
 */
namespace SyvaTro.VirtualGolfInstaller.Model;

public class OperationProgress
{
    public OperationProgress(long done, long total)
    {
        Done = done;
        Total = total;
    }

    public long Done { get; }
    public long Total { get; }
}
