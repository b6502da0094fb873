using System;
using System.Threading;
using System.Threading.Tasks;

namespace SyvaTro.VirtualGolfInstaller.Model;

/// <summary>
/// A job the user can start: it reports the files done of all (total) and the bytes done of the
/// current file (file), and stops when the token is cancelled.
/// </summary>
interface IOperation
{
    bool IsExecutable { get; }
    long TotalBytes { get; }

    Task Execute(IProgress<OperationProgress> totalProgress = null, IProgress<OperationProgress> fileProgress = null, CancellationToken token = default);
}
