namespace Oblatix.CyveTor.Server.Resources;

public class GroupResource
{
    public string? TextData { get; init; }

    public string? DisplayName { get; init; }

    public string? Color { get; init; }

    public bool SkipColor { get; init; }

    public string? Icon16 { get; init; }

    public string? Icon32 { get; init; }

    public string? FolderId { get; init; }

    public string? DisplayKey { get; init; }
}
