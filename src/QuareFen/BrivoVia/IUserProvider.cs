/*
 * Exposes the current user of the account server.
 */
using QuareFen.BrivoVia.Login;

namespace QuareFen.BrivoVia;

public interface IUserProvider
{
    User User { get; }
}
