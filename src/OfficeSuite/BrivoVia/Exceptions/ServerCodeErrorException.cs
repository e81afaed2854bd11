namespace OfficeSuite.BrivoVia.Exceptions;

/// <summary>
/// The account server answered with an error code.
/// </summary>
public class ServerCodeErrorException : Exception
{
    public ServerCodeErrorException(ApiErrorCode code, ServerErrorPayload? payload = null)
        : base($"The server answered {code}.")
    {
        Code = code;
        Payload = payload;
    }

    public ApiErrorCode Code { get; }

    public ServerErrorPayload? Payload { get; }
}
