namespace MiraLor.Utils;

public interface IUriOpener
{
    /// <summary>
    /// Opens the address in the browser; a failure is logged, not thrown.
    /// </summary>
    void OpenSafe(string url);
}
