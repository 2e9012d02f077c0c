namespace Oblatix.CyveTor.Shared;

public class NotFoundException : Exception
{
    public NotFoundException(string message) : base(message)
    {
    }
}
