namespace Oblatix.CyveTor.Shared.Helpers;

public static class StringExtensions
{
    /// <summary>
    /// Lower-cases the first character ("RelatedActivityId" gives "relatedActivityId").
    /// </summary>
    public static string ToCamelCase(this string s)
    {
        return s.Length == 0 ? s : char.ToLowerInvariant(s[0]) + s[1..];
    }

    /// <summary>
    /// Upper-cases the first character ("relatedActivityId" gives "RelatedActivityId").
    /// </summary>
    public static string ToPascalCase(this string s)
    {
        return s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];
    }
}
