using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public class GetOrCreateUserResult
{
    public GetOrCreateUserResult(ServerUser serverUser, bool existed)
    {
        ServerUser = serverUser;
        Existed = existed;
    }

    public ServerUser ServerUser { get; }

    /// <summary>
    /// False when the user was just created.
    /// </summary>
    public bool Existed { get; }
}
