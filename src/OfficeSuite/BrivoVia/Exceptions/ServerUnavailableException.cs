namespace OfficeSuite.BrivoVia.Exceptions;

/// <summary>
/// The account server could not be reached.
/// </summary>
public class ServerUnavailableException : Exception
{
    public ServerUnavailableException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
