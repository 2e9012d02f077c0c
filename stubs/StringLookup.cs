// Stand-in for the product's hidden string and number tables. It decodes nothing: each id gives a
// neutral value made from the id itself (a string that is a valid XML name, or the number).
internal static class StringLookup
{
    public static string Get(int id) => "s" + id;
}

internal static class StateKeys
{
    public static int Get(int id) => id;
}
