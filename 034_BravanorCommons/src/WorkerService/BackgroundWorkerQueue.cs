using System.Threading.Channels;

namespace Bravanor.WorkerService;

/// <summary>
/// Work the requests hand to the Worker, run one after another in the order queued.
/// </summary>
public class BackgroundWorkerQueue
{
    private readonly Channel<Func<CancellationToken, Task>> _workItems = Channel.CreateUnbounded<Func<CancellationToken, Task>>();

    public void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem)
    {
        ArgumentNullException.ThrowIfNull(workItem);
        _workItems.Writer.TryWrite(workItem);
    }

    public async Task<Func<CancellationToken, Task>> DequeueAsync(CancellationToken cancellationToken) =>
        await _workItems.Reader.ReadAsync(cancellationToken);
}
