/*
 * Carries the user before and after a change to handlers of a user-info event.
 */
using QuareFen.BrivoVia.Login;

namespace QuareFen.BrivoVia.EventArguments;

public sealed class UserInfoArgs : EventArgs
{
    public UserInfoArgs(User oldUser, User newUser)
    {
        OldUser = oldUser;
        NewUser = newUser;
    }

    public User OldUser { get; }

    public User NewUser { get; }
}
