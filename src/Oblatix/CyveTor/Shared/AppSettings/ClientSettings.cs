namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The settings handed to clients; Global is a JSON object.
/// </summary>
public record ClientSettings
{
    public string? Global { get; init; }
}
