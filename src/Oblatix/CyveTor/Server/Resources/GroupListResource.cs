namespace Oblatix.CyveTor.Server.Resources;

public class GroupListResource
{
    public string? Color { get; init; }

    public string[] GroupIds { get; init; } = [];
}
