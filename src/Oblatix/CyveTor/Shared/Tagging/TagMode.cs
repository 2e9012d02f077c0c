namespace Oblatix.CyveTor.Shared.Tagging;

public enum TagMode
{
    /// <summary>
    /// Adds the tags that are not there yet and keeps the others.
    /// </summary>
    Append,
}
