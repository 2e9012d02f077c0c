namespace Oblatix.CyveTor.Shared;

/// <summary>
/// The request asks for something that can't be done.
/// </summary>
public class OperationValidationException : Exception
{
    public OperationValidationException(string message) : base(message)
    {
    }
}
