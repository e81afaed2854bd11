namespace QuareFen.Threading.Tasks;

/// <summary>
/// Runs one operation at a time: beginning a new one cancels the one still running.
/// </summary>
public sealed class CancelAndRestartOperation
{
    private readonly object sync = new();
    private CancellationTokenSource? current;

    public CancellationTokenSource BeginOperation()
    {
        CancellationTokenSource next = new();
        lock (sync)
        {
            current?.Cancel();
            current = next;
        }

        return next;
    }

    public void EndOperation(CancellationTokenSource cancellationTokenSource)
    {
        lock (sync)
        {
            if (current == cancellationTokenSource)
                current = null;
        }

        cancellationTokenSource.Dispose();
    }
}
