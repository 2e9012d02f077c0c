namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// What the signed-in user is authorized for. NotSet allows nothing.
/// </summary>
public class AuthorizationToken
{
    private readonly IReadOnlySet<Operation> _operations;

    public AuthorizationToken(IEnumerable<Operation> operations)
    {
        _operations = operations.ToHashSet();
    }

    public static AuthorizationToken NotSet { get; } = new([]);

    public bool IsAuthorized(Operation operation) => _operations.Contains(operation);

    public void AssertAuthorized(Operation operation)
    {
        if (!IsAuthorized(operation))
        {
            throw new OperationNotAuthorizedException($"Not authorized for {operation}.");
        }
    }
}

public class OperationNotAuthorizedException : Exception
{
    public OperationNotAuthorizedException(string message) : base(message)
    {
    }
}
