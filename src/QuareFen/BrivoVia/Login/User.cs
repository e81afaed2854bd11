namespace QuareFen.BrivoVia.Login;

/// <summary>
/// The user of the account server; signed in when there is an account.
/// </summary>
public sealed record User(string? Account, string? Token)
{
    public bool IsLogged => !String.IsNullOrEmpty(Account);
}
