namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

public static class ChangeLogSchemas
{
    public static readonly ChangeLogSchema Application = new(new ChangeLogSchemaType("Application"));

    public static readonly ChangeLogSchema Document = new(new ChangeLogSchemaType("Document"));

    public static readonly ChangeLogSchema ComputerUsage = new(new ChangeLogSchemaType("ComputerUsage"));

    public static readonly ChangeLogSchema Tag = new(new ChangeLogSchemaType("Tag"));
}

public record ChangeLogSchema(ChangeLogSchemaType Type);

public record ChangeLogSchemaType(string Name);
