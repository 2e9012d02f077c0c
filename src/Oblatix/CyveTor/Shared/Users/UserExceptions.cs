namespace Oblatix.CyveTor.Shared.Users;

public class UserNotFoundException : Exception
{
}
