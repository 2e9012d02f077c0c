/*
 * Holds one shared report's data in init-only properties, fixed once built; reference values may
 * be null.
 */
namespace Oblatix.CyveTor.Server.SharedReports;

public class SharedReport
{
    public int Id { get; init; }

    public string? Hash { get; init; }

    public string? Name { get; init; }

    public string[]? TagCombinations { get; init; }

    public int BillableFilterType { get; init; }
}
