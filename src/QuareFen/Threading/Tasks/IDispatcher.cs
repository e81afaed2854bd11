namespace QuareFen.Threading.Tasks;

/// <summary>
/// Runs work on the user interface thread.
/// </summary>
public interface IDispatcher
{
    Task InvokeAsync(Func<Task> action);

    Task<T> InvokeFuncAsync<T>(Func<T> func);
}
