using System;
using System.Threading;
using System.Threading.Tasks;

namespace SyvaTro.VirtualGolfInstaller.Model;

/// <summary>
/// An operation planned when it is built: the bytes it moves, and the installation that results.
/// </summary>
abstract class Operation : IOperation
{
    public long TotalBytes { get; protected set; }
    public InstallationInfo Result { get; protected set; }

    public virtual bool IsExecutable => TotalBytes > 0;

    public abstract Task Execute(IProgress<OperationProgress> totalProgress = null, IProgress<OperationProgress> fileProgress = null, CancellationToken token = default);
}
