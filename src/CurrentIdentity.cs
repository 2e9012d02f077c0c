using System;

/// <summary>
/// The licence in force: its tag and the record the licence service found for it.
/// </summary>
internal class CurrentIdentity
{
    /// <summary>
    /// The trial: every host, and a record with no quantity, so it licenses no user count.
    /// </summary>
    public static readonly CurrentIdentity Unrestricted = new(TagPair.Empty, new AttendanceRecord(true, null, null, string.Empty));

    public CurrentIdentity(TagPair licenseId, AttendanceRecord? metadata)
    {
        LicenseId = licenseId;
        Metadata = metadata;
    }

    public TagPair LicenseId { get; }

    public AttendanceRecord? Metadata { get; }

    /// <summary>
    /// The licensed quantity of the record, as a user limit.
    /// </summary>
    public IdentityLicense License => new(Metadata?.Quantity);

    public IdentitySettings Settings { get; } = new(false);

    /// <summary>
    /// The server keeps its data in the document store.
    /// </summary>
    public IdentityDatabase Database { get; } = new(default, string.Empty);
}

internal record IdentityLicense(int? UserLimit);

internal record IdentitySettings(bool IsDisabled);

internal record IdentityDatabase(IdentityDatabaseType Type, string ConnectionString);

internal enum IdentityDatabaseType
{
    DocumentStore,
}
