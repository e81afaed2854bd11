/*
 * Declares logging at three levels; only errors must carry an exception, while info and warnings
 * take one optionally.
 */
namespace QuareFen.Core.Contracts.Interfaces;

public interface ILogger
{
    void LogInfo(string message, Exception? exception = null);

    void LogWarn(string message, Exception? exception = null);

    void LogError(string message, Exception exception);
}
