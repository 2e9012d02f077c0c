using System.Text.Json.Serialization;

namespace Oblatix.CyveTor.Shared.Timelines;

public record Timeline
{
    public string TimelineKey { get; init; } = "";

    public TimelineOwner? Owner { get; init; }

    [JsonIgnore]
    public int? OwnerId => Owner?.UserId;

    public string? SchemaName { get; init; }

    public IReadOnlyList<string> Tags { get; init; } = [];
}

public record TimelineOwner
{
    public TimelineOwner(int userId, int? organizationId = null)
    {
        UserId = userId;
        OrganizationId = organizationId;
    }

    public int UserId { get; init; }

    public int? OrganizationId { get; init; }
}
