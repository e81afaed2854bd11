namespace QuareFen.Core.Contracts.Interfaces;

public interface IQuarefenRegistries
{
    /// <summary>
    /// Reads the UTC date of the program's first startup.
    /// </summary>
    bool TryReadStartupDate(out DateTime startupDate);
}
