/*
 * Groups items by their user's primary team, leaving out items whose team cannot be resolved
 * instead of grouping them under a null key. The dictionary overload resolves the team id and
 * forwards to the delegate overload, which does the filtering and grouping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public static class PrimaryTeamAggregationExtensions
{
    public static IEnumerable<IGrouping<Team, T>> GroupByPrimaryTeam<T>(this IEnumerable<T> source,
        Func<T, ServerUser> getUser, IReadOnlyDictionary<int, Team> teamById)
    {
        return source.GroupByPrimaryTeam(a =>
        {
            var user = getUser(a);
            // A null user, a missing PrimaryTeamId, or an id that is not in teamById all yield
            // null.
            return user?.PrimaryTeamId is not null ? teamById.GetValueOrDefault(user.PrimaryTeamId.Value) : default;
        });
    }

    public static IEnumerable<IGrouping<Team, T>> GroupByPrimaryTeam<T>(this IEnumerable<T> source,
        Func<T, Team?> getPrimaryTeam)
    {
        return source.Select(a => (item: a, team: getPrimaryTeam(a))).Where(a => a.team != null).GroupBy(a => a.team!, a => a.item);
    }
}
