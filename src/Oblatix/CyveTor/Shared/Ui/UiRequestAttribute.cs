namespace Oblatix.CyveTor.Shared.Ui;

/// <summary>
/// Marks a UI request type and says what access it needs.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UiRequestAttribute : Attribute
{
    public UiRequestAttribute(UiRequestAccess access)
    {
        Access = access;
    }

    public UiRequestAccess Access { get; }
}

public enum UiRequestAccess
{
    None,
}
