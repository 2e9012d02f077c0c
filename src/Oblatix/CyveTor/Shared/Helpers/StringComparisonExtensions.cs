/*
 * Compares strings ordinally ignoring case, so "ABC" equals "abc" under any culture.
 */
namespace Oblatix.CyveTor.Shared.Helpers;

public static class StringComparisonExtensions
{
    public static bool EqualsIgnoringCase(this string value, string other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
}
