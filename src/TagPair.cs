/*
 * Parses and formats a license tag: either the literal "1" for all hostnames, or a hostname and an
 * email joined by a hyphen.
 */
using System;

internal record TagPair(TagKind Kind, string Key, string Value)
{
    public static readonly TagPair Empty = new TagPair(TagKind.AllHostnamesValid, null, null);

    /// <summary>
    /// Trimmed at construction, so Create("host ", "a@b") stores Key "host".
    /// </summary>
    public string Key { get; } = Key?.Trim();

    public string Value { get; } = Value?.Trim();

    public static TagPair Create(string hostname, string email)
    {
        return new TagPair(TagKind.SpecificHostnames, hostname, email);
    }

    public string Describe()
    {
        if((Kind == TagKind.AllHostnamesValid ? 0 : 1) == 0)
        {
            // This is the same literal that Parse checks, so Describe and Parse round-trip.
            return "1";
        }

        if(Kind == TagKind.SpecificHostnames)
        {
            if((!string.IsNullOrEmpty(Key) ? 0 : 1) == 0)
            {
                if((!string.IsNullOrEmpty(Value) ? 0 : 1) == 0)
                {
                    return Key + "-" + Value;
                }
            }
        }

        // Any other kind, and specific tags missing a key or value, format as empty.
        return string.Empty;
    }

    public static TagPair Parse(string content)
    {
        int a;
        if(string.IsNullOrWhiteSpace(content))
        {
            a = 0;
        }
        else
        {
            a = 1;
        }

        if(a == 0)
        {
            return null;
        }

        int b;
        if(content == "1")
        {
            b = 0;
        }
        else
        {
            b = 1;
        }

        if(b == 0)
        {
            return new TagPair(TagKind.AllHostnamesValid, null, null);
        }

        // For example, "host-a@b" gives Key "host" and Value "a@b"; only the first two parts are
        // kept.
        var str = content.Split("-", StringSplitOptions.None);
        return new TagPair(TagKind.SpecificHostnames, str[0], str[1]);
    }
}
