/*
 * Drives the merge endpoint for a user's own timelines over HTTP. A source timeline owned by an
 * existing user is merged into that owner's server-tag timeline, which gains the union of both tag
 * lists while the source is removed. Timelines are saved straight into the "timelines" document
 * collection. The admin user's id is looked up first so that it can be set as the owner.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Tests;

public class MyTimelinesTests
{
    [Fact]
    public async Task TimelineIsMergedIntoItsOwnersServerTagTimeline()
    {
        using var factory = new ServerFactory();
        var client = factory.CreateClient("admin");
        // The key goes into the query unescaped, so "a%2Fb" reaches the server as "a/b".
        Task<HttpResponseMessage> MergeAsync(string key) => client.PostAsync("ui-api/myTimelines/merge?sourceTimelineKey=" + key, null);
        // A key that cannot name a document names no timeline.
        foreach (var key in new[] { "unknown", "", "a%2Fb" })
            Assert.Equal(HttpStatusCode.NotFound, (await MergeAsync(key)).StatusCode);

        // The admin user exists at this point because its earlier requests signed it in.
        var adminId = (await factory.Services.GetRequiredService<IUserDatabase>().GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("CyveTor", "admin"), default)).Single().UserId;
        var documents = factory.Services.GetRequiredService<DocumentDatabase>();
        await documents.SaveAsync("timelines", "server", new Timeline { TimelineKey = "server", Owner = new TimelineOwner(adminId), SchemaName = ServerTagTimelineService.SchemaName, Tags = ["a", "b"] });
        await documents.SaveAsync("timelines", "laptop", new Timeline { TimelineKey = "laptop", Owner = new TimelineOwner(adminId), Tags = ["b", "c"] });
        await documents.SaveAsync("timelines", "orphan", new Timeline { TimelineKey = "orphan", Owner = new TimelineOwner(99), Tags = ["d"] });

        // The server-tag timeline cannot be merged into itself, and a timeline whose owner id 99
        // names no user has no target, so both give BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await MergeAsync("server")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await MergeAsync("orphan")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await MergeAsync("laptop")).StatusCode);

        var timelines = factory.Services.GetRequiredService<ITimelineService>();
        // ["a", "b"] merged with ["b", "c"] gives ["a", "b", "c"]: the shared tag appears once and
        // order is kept.
        Assert.Equal(["a", "b", "c"], (await timelines.GetTimelineAsync("server", default))!.Tags);
        Assert.Null(await timelines.GetTimelineAsync("laptop", default));
        // The refused merge left the orphan timeline in place.
        Assert.NotNull(await timelines.GetTimelineAsync("orphan", default));

        client = factory.CreateClient("bob");
        // Another user gets Forbidden for the same key where admin got BadRequest, so the
        // permission check comes before the owner check.
        Assert.Equal(HttpStatusCode.Forbidden, (await MergeAsync("orphan")).StatusCode);
    }
}
