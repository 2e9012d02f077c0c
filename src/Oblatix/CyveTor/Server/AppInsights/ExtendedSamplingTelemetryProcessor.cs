/*
 * Runs before the sampling processor in the telemetry chain and forwards every item to the next
 * processor. Along the way it marks some items so sampling keeps them, by setting their sampling
 * percentage to 100. An item is marked when it is a trace at or above the configured minimum
 * severity. It is also marked when its "CategoryName" property starts with a configured prefix,
 * ignoring case. With neither setting given, items pass through unchanged.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;

using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using System;
using System.Linq;

namespace Oblatix.CyveTor.Server.AppInsights;

public class ExtendedSamplingTelemetryProcessor : ITelemetryProcessor
{
	private readonly ITelemetryProcessor _next;
	private readonly string[]? _excludedCategories;
	private readonly SeverityLevel? _excludedMinSeverityLevel;

	public ExtendedSamplingTelemetryProcessor(ITelemetryProcessor next, string[]? excludedCategories, SeverityLevel? excludedMinSeverityLevel)
	{
		_next = next ?? throw new ArgumentNullException(nameof(next));
		_excludedCategories = excludedCategories;
		_excludedMinSeverityLevel = excludedMinSeverityLevel;
	}

	public void Process(ITelemetry telemetry)
	{
		// To exclude the telemetry item from sampling, set the sampling percentage to 100
		if (telemetry is ISupportSampling t)
		{
			// Only items implementing ISupportSampling can be marked. Other items are forwarded
			// untouched.
			if (IsExcludedSeverityLevel(telemetry) || IsExcludedCategory(telemetry))
			{
				t.SamplingPercentage = 100;
			}
		}

		// Next process
		_next.Process(telemetry);
	}

	private bool IsExcludedSeverityLevel(ITelemetry telemetry)
	{
		// Check severity level
		if (_excludedMinSeverityLevel.HasValue)
		{
			if (telemetry is TraceTelemetry traceTelemetry)
			{
				var telemetrySeverityLevel = traceTelemetry.SeverityLevel;
				var excludedSeverityLevel = _excludedMinSeverityLevel;

				// With a minimum of Warning, Error and Critical traces are kept and Information is
				// not. A trace with no severity compares false.
				if (telemetrySeverityLevel >= excludedSeverityLevel)
				{
					return true;
				}
			}
		}

		return false;
	}

	private bool IsExcludedCategory(ITelemetry telemetry)
	{
		// Check category
		if (_excludedCategories?.Any() == true)
		{
			// Items with no CategoryName, or a blank one, are never excluded by category.
			if (telemetry is ISupportProperties s && s.Properties.TryGetValue("CategoryName", out var categoryName))
			{
				if (!string.IsNullOrWhiteSpace(categoryName))
				{
					// This is a prefix match, so "Microsoft" matches both
					// "Microsoft.AspNetCore.Hosting" and "microsoft.x".
					return _excludedCategories.Any(c => categoryName.StartsWith(c, StringComparison.OrdinalIgnoreCase));
				}
			}
		}

		return false;
	}
}
