/*
 * Builds EntityValues for legacy folders, groups, group lists and activities from their resources.
 * Group and activity values start from the pairs parsed out of their text data, then get fixed
 * resource fields appended. Referenced folders, groups and group lists are turned into entity ids
 * by looking up their resource ids in the supplied Change dictionaries. Each referenced id must be
 * present, or the dictionary indexer throws.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Server.LegacyTimelines;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.LegacyTimelines;

public static class LegacyEntityValueFactory
{
	public static EntityValues CreateFolder(FolderResource folder)
	{
		return EntityValues.CreateNonNullValues(new KeyValuePair<string, object>("name", folder.DisplayName), new KeyValuePair<string, object>("color", folder.Color), new KeyValuePair<string, object>("key", folder.DisplayKey));
	}

	public static EntityValues CreateGroup(GroupResource group, Dictionary<string, Change> folders)
	{
		// ToArray parses the text data once; otherwise the All check and the later enumeration
		// would each parse it.
		IEnumerable<KeyValuePair<string, object>> values = LegacyEntityTextDataHelper.GetValuesFromTextData(group.TextData).ToArray();
		// DisplayName is added only when the text data has no "name" pair with a non-null value.
		// For example, a parsed name "Work" keeps DisplayName out.
		if (values.All(a => a.Key != "name" || a.Value == null))
		{
			values = values.Append(new KeyValuePair<string, object>("name", group.DisplayName));
		}
		return EntityValues.CreateNonNullValues(values.Append(new KeyValuePair<string, object>("color", group.Color)).Append(new KeyValuePair<string, object>("skipColor", group.SkipColor)).Append(new KeyValuePair<string, object>("icon16", group.Icon16)).Append(new KeyValuePair<string, object>("icon32", group.Icon32))
			.Append(new KeyValuePair<string, object>("folderId", (group.FolderId != null) ? folders[group.FolderId].EntityId : ((int?)null)))
			.Append(new KeyValuePair<string, object>("key", group.DisplayKey))
			.ToArray());
	}

	public static EntityValues CreateGroupList(GroupListResource groupList, Dictionary<string, Change> groups)
	{
		// Every group id must be a key of the groups dictionary, and the resulting entity ids keep
		// the list's order.
		return EntityValues.CreateNonNullValues(new KeyValuePair<string, object>("color", groupList.Color), new KeyValuePair<string, object>("groupIds", groupList.GroupIds.Select(a => groups[a].EntityId).ToArray()));
	}

	public static EntityValues CreateActivity(ActivityResource activity, bool setName, Dictionary<string, Change> groups, Dictionary<string, Change> groupLists)
	{
		// An activity whose start and end do not form a valid interval produces null instead of
		// values.
		ActivityTimeInterval timeInterval = ActivityTimeInterval.CreateValidOrNull(activity.StartTime, activity.EndTime);
		if (timeInterval == null)
		{
			return null;
		}
		// When setName is false, a null name is passed for this activity. Group and group-list ids
		// follow the same lookup rule as folders.
		return EntityValues.CreateNonNullValues(LegacyEntityTextDataHelper.GetValuesFromTextData(activity.TextData).Append(new KeyValuePair<string, object>("name", setName ? activity.DisplayName : null)).Append(new KeyValuePair<string, object>("groupId", (activity.GroupId != null) ? groups[activity.GroupId].EntityId : ((int?)null)))
			.Append(new KeyValuePair<string, object>("groupListId", (activity.GroupListId != null) ? groupLists[activity.GroupListId].EntityId : ((int?)null)))
			.Append(new KeyValuePair<string, object>("isActive", activity.IsActive))
			.Append(timeInterval.CreateFieldValue())
			.ToArray());
	}
}
