using System.Reflection;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.Mediator;

/// <summary>
/// The UI request types of this program, by name.
/// </summary>
public class RequestTypeCache
{
    private readonly Dictionary<string, Type> _types = typeof(RequestTypeCache).Assembly.GetTypes()
        .Where(a => a.GetCustomAttribute<UiRequestAttribute>(false) is not null)
        .ToDictionary(a => a.Name);

    public Type? GetType(string requestName) => _types.GetValueOrDefault(requestName);
}
