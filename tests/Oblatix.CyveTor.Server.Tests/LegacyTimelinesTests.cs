/*
 * Checks the helpers that carry legacy timeline resources into change-log entity values and back.
 * XML text data is read into camel-cased name/value pairs, and values are written as XML under a
 * root named after the schema. Folder, group, group-list and activity resources map to value
 * dictionaries whose string references are resolved to entity ids through a change map. Moving
 * resources copy their fields. Each test calls static helpers directly, with no server or store.
 */
using System.Dynamic;
using Oblatix.CyveTor.Server.LegacyTimelines;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Server.SharedReports;
using Oblatix.CyveTor.Server.UserDataMoving.Target;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.Tests;

public class LegacyTimelinesTests
{
    /// <summary>
    /// Fixed instant used as every activity's start, so each interval built from it is the same on
    /// every run.
    /// </summary>
    private static readonly DateTime Start = new(2024, 5, 1, 23, 0, 0);
    /// <summary>
    /// Resolves resource keys to entity ids: key "a" gives 1 and "b" gives 2, so a reference "b"
    /// shows up as 2 in the expected values.
    /// </summary>
    private static readonly Dictionary<string, Change> Changes = new() { ["a"] = new() { EntityId = 1 }, ["b"] = new() { EntityId = 2 } };

    [Fact]
    public void TextDataGivesCamelCaseValues()
    {
        // The input begins with a byte-order mark and contains an empty element and an
        // IsOvernightActivity element. Only Name and RelatedActivityId come back, each with its
        // first letter lowered, and "7" is parsed to the number 7.
        var values = LegacyEntityTextDataHelper.GetValuesFromTextData(
            "\ufeff<R><Name>n</Name><Empty /><IsOvernightActivity>true</IsOvernightActivity><RelatedActivityId>7</RelatedActivityId></R>");
        Assert.Equal([new("name", "n"), new("relatedActivityId", 7)], values);
        // A RelatedActivityId that does not parse as a number is kept as the raw string.
        Assert.Equal("x", LegacyEntityTextDataHelper.GetValuesFromTextData("<R><RelatedActivityId>x</RelatedActivityId></R>").Single().Value);
        // Empty text gives an empty result rather than an exception.
        Assert.Empty(LegacyEntityTextDataHelper.GetValuesFromTextData(""));
    }

    [Fact]
    public void ValuesBecomeTextDataUnderTheSchemasRoot()
    {
        // The expando is filled through its dictionary interface so keys can be set by name. The
        // key "color" is written back as the element Color.
        IDictionary<string, object?> other = new ExpandoObject();
        other["color"] = "red";
        // All four activity schemas give the same shape under a root of prefix plus
        // "ActivityTextData": the extra values come first, then RelatedActivityId, then Notes.
        foreach (var (schema, prefix) in new[] { (ChangeLogSchemas.Application, "Application"), (ChangeLogSchemas.Document, "Document"), (ChangeLogSchemas.ComputerUsage, "ComputerUsage"), (ChangeLogSchemas.Tag, "Tag") })
        {
            Assert.Equal($"<{prefix}ActivityTextData><Color>red</Color><RelatedActivityId>7</RelatedActivityId><Notes>n</Notes></{prefix}ActivityTextData>",
                LegacyEntityTextDataHelper.GetTextDataFromActivity(schema.Type.Name, "Activity", 7, "n", (ExpandoObject)other));
        }
        // Groups get neither RelatedActivityId nor Notes, only the extra values under a root of
        // schema plus "GroupTextData".
        Assert.Equal("<TagGroupTextData><Color>red</Color></TagGroupTextData>", LegacyEntityTextDataHelper.GetTextDataFromGroup(ChangeLogSchemas.Tag.Type.Name, "Group", (ExpandoObject)other));
    }

    [Fact]
    public void NothingToWriteOrAnUnknownSchemaGivesNoTextData()
    {
        // With nothing to write, the result is null rather than an empty root element.
        Assert.Null(LegacyEntityTextDataHelper.GetTextDataFromGroup(ChangeLogSchemas.Tag.Type.Name, "Group", new ExpandoObject()));
        // An unknown schema gives null without touching the null notes and values passed alongside
        // it.
        Assert.Null(LegacyEntityTextDataHelper.GetTextDataFromActivity("Unknown", "Activity", 7, null!, null!));
    }

    [Fact]
    public void ResourcesBecomeEntityValuesWithIdsFromTheChanges()
    {
        // The folder's display name is stored as "name" and its color is kept as given.
        Assert.Equal(new Dictionary<string, object> { ["name"] = "f", ["color"] = "c" },
            LegacyEntityValueFactory.CreateFolder(new FolderResource { DisplayName = "f", Color = "c" }).Values);
        // The name from the text data ("t") wins over the display name "g". FolderId "b" resolves
        // through the changes to 2, and DisplayKey is stored as "key".
        Assert.Equal(new Dictionary<string, object> { ["name"] = "t", ["skipColor"] = true, ["folderId"] = 2, ["key"] = "k" },
            LegacyEntityValueFactory.CreateGroup(new GroupResource { TextData = "<G><Name>t</Name></G>", DisplayName = "g", SkipColor = true, FolderId = "b", DisplayKey = "k" }, Changes).Values);
        // Group ids are resolved in the order given, so ["b", "a"] becomes [2, 1].
        Assert.Equal(new Dictionary<string, object> { ["color"] = "c", ["groupIds"] = new[] { 2, 1 } },
            LegacyEntityValueFactory.CreateGroupList(new GroupListResource { Color = "c", GroupIds = ["b", "a"] }, Changes).Values);
        var activity = new ActivityResource { StartTime = Start, EndTime = Start.AddHours(2), TextData = "<A><Notes>n</Notes></A>", DisplayName = "d", GroupId = "a", GroupListId = "b", IsActive = true };
        // Notes come from the text data and the name from DisplayName because the flag is true.
        // Group "a" resolves to 1 through the first map and group list "b" to 2 through the
        // second. The start and end become one timeInterval value.
        Assert.Equal(new Dictionary<string, object> { ["notes"] = "n", ["name"] = "d", ["groupId"] = 1, ["groupListId"] = 2, ["isActive"] = true, ["timeInterval"] = ActivityTimeInterval.CreateValidOrNull(Start, Start.AddHours(2))! },
            LegacyEntityValueFactory.CreateActivity(activity, true, Changes, Changes).Values);
    }

    [Fact]
    public void GroupWithoutTextDataNameTakesTheDisplayNameAndActivityWithoutSetNameHasNone()
    {
        // With no text data the name falls back to the display name. SkipColor is stored even when
        // false, and folderId and key are left out when unset.
        Assert.Equal(new Dictionary<string, object> { ["name"] = "g", ["skipColor"] = false },
            LegacyEntityValueFactory.CreateGroup(new GroupResource { DisplayName = "g" }, Changes).Values);
        var activity = new ActivityResource { StartTime = Start, EndTime = Start.AddHours(2), DisplayName = "d" };
        // With the flag false, no name is written even though a display name is set.
        Assert.DoesNotContain("name", LegacyEntityValueFactory.CreateActivity(activity, false, Changes, Changes).Values.Keys);
    }

    [Fact]
    public void ActivityWithoutAValidIntervalGivesNoValues()
    {
        // A zero-length interval is not valid, so no values are made.
        Assert.Null(LegacyEntityValueFactory.CreateActivity(new ActivityResource { StartTime = Start, EndTime = Start }, true, Changes, Changes));
        // An end before the start is refused in the same way.
        Assert.Null(LegacyEntityValueFactory.CreateActivity(new ActivityResource { StartTime = Start, EndTime = Start.AddHours(-1) }, true, Changes, Changes));
    }

    [Fact]
    public void MovingResourcesCopyTheirFields()
    {
        string[] tags = ["t"];
        // Each field of the shared report is expected to come back unchanged on the resource.
        var report = SharedReportResource.Create(new SharedReport { Id = 3, Hash = "h", Name = "n", TagCombinations = tags, BillableFilterType = 2 });
        Assert.Equal((3, "h", "n", tags, 2), (report.Id, report.Hash, report.Name, report.TagCombinations, report.BillableFilterType));
        var screenshot = ScreenshotDocumentsResource.Create("u", "e", Start, 9);
        // The DateTime start is compared as a DateTimeOffset and the sequence as a long, matching
        // the resource's property types.
        Assert.Equal(("u", "e", (DateTimeOffset)Start, 9L), (screenshot.OpenIdConnectUserId, screenshot.EnvironmentId, screenshot.ScreenshotTime, screenshot.Sequence));
    }
}
