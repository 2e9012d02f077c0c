namespace Oblatix.CyveTor.Server.Resources;

public class FolderResource
{
    public string? DisplayName { get; init; }

    public string? Color { get; init; }

    public string? DisplayKey { get; init; }
}
