namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

public class EntityValues
{
    private EntityValues(IReadOnlyDictionary<string, object> values)
    {
        Values = values;
    }

    public IReadOnlyDictionary<string, object> Values { get; }

    /// <summary>
    /// Keeps the pairs whose value is not null; a later pair replaces an earlier one with the same key.
    /// </summary>
    public static EntityValues CreateNonNullValues(params KeyValuePair<string, object>[] values)
    {
        var nonNullValues = new Dictionary<string, object>();
        foreach (var (key, value) in values)
        {
            if (value != null)
            {
                nonNullValues[key] = value;
            }
        }
        return new EntityValues(nonNullValues);
    }
}
