/*
 * Converts between legacy XML "text data" and key/value field pairs. GetValuesFromTextData reads
 * each child element of the root into a camelCase key, and GetTextData does the reverse for
 * activities and groups. GetTextData turns PascalCase keys into elements under a root named from
 * the schema's prefix and the entity type. The prefix table at the top decides which schemas can
 * produce text data; any other schema yields null.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.LegacyTimelines;

public static class LegacyEntityTextDataHelper
{
	/// <summary>
	/// Maps a change-log schema's type name to the first part of the XML root element name.
	/// </summary>
	private static readonly Dictionary<string, string> TextDataRootPrefixBySchemaName = new Dictionary<string, string>
	{
		{
			ChangeLogSchemas.Application.Type.Name,
			"Application"
		},
		{
			ChangeLogSchemas.Document.Type.Name,
			"Document"
		},
		{
			ChangeLogSchemas.ComputerUsage.Type.Name,
			"ComputerUsage"
		},
		{
			ChangeLogSchemas.Tag.Type.Name,
			"Tag"
		}
	};

	/// <summary>
	/// Lazy iterator: nothing is parsed until the result is enumerated, and each enumeration parses
	/// the string again.
	/// </summary>
	public static IEnumerable<KeyValuePair<string, object>> GetValuesFromTextData(string textData)
	{
		// A leading byte-order-mark character is stripped before parsing.
		if (!string.IsNullOrEmpty(textData) && textData[0] == '\ufeff')
		{
			textData = textData.Substring(1);
		}
		// Null or empty text yields no pairs instead of a parse error.
		XElement rootElement = (string.IsNullOrEmpty(textData) ? null : XDocument.Parse(textData).Root);
		if (rootElement == null)
		{
			yield break;
		}
		foreach (XElement element in rootElement.Elements())
		{
			// Empty elements are skipped, so a field written with a null value does not come back.
			// IsOvernightActivity is never returned.
			if (element.IsEmpty || element.Name.LocalName == "IsOvernightActivity")
			{
				continue;
			}
			// Only RelatedActivityId becomes an int, and only when it parses; every other value,
			// or an unparsable id, stays a string.
			object value = element.Name.LocalName == "RelatedActivityId" && int.TryParse(element.Value, out var intValue) ? intValue : element.Value;
			yield return new KeyValuePair<string, object>(element.Name.LocalName.ToCamelCase(), value);
		}
	}

	public static string GetTextDataFromActivity(string schemaName, string entityTypeName, int? relatedActivityId, string activityNotes, ExpandoObject other)
	{
		return GetTextData(schemaName, entityTypeName, relatedActivityId, activityNotes, other);
	}

	public static string GetTextDataFromGroup(string schemaName, string entityTypeName, ExpandoObject other)
	{
		return GetTextData(schemaName, entityTypeName, null, null, other);
	}

	private static string GetTextData(string schemaName, string entityTypeName, int? relatedActivityId, string activityNotes, ExpandoObject other)
	{
		// With nothing to write (no extra fields, no related id and no notes), the result is null
		// rather than an empty root element.
		if ((other == null || !other.Any()) && !relatedActivityId.HasValue && activityNotes == null)
		{
			return null;
		}
		// An unknown schema gives null here, before GetTextDataRootName is reached.
		if (!TextDataRootPrefixBySchemaName.ContainsKey(schemaName))
		{
			return null;
		}
		// Related id and notes go after the extra fields, so they become the last elements.
		IEnumerable<KeyValuePair<string, object>> fieldPairs = other ?? Enumerable.Empty<KeyValuePair<string, object>>();
		if (relatedActivityId.HasValue)
		{
			fieldPairs = fieldPairs.Append(new KeyValuePair<string, object>("RelatedActivityId", relatedActivityId.Value));
		}
		if (activityNotes != null)
		{
			fieldPairs = fieldPairs.Append(new KeyValuePair<string, object>("Notes", activityNotes));
		}
		// Keys are converted to PascalCase element names. A null value gives an empty element,
		// which GetValuesFromTextData later skips.
		XElement[] fieldElements = fieldPairs.Select(a => new XElement(a.Key.ToPascalCase(), a.Value)).ToArray();
		if (!fieldElements.Any())
		{
			return null;
		}
		XName rootName = GetTextDataRootName(schemaName, entityTypeName);
		// Written on one line with no indentation. For example, the Application schema with entity
		// type "Usage" gives root ApplicationUsageTextData.
		return new XElement(rootName, fieldElements).ToString(SaveOptions.DisableFormatting);
	}

	private static XName GetTextDataRootName(string schemaName, string entityTypeName)
	{
		string rootPrefix = TextDataRootPrefixBySchemaName.GetValueOrDefault(schemaName);
		if (rootPrefix == null)
		{
			throw new InvalidOperationException("Unknown text data schema name: " + schemaName);
		}
		// Example: prefix "Tag" with entity type "Group" gives "TagGroupTextData".
		return rootPrefix + entityTypeName + "TextData";
	}
}
