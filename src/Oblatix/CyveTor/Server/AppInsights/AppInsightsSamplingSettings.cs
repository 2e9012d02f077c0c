/*
 * Sampling options. A Percentage from 0 to 100 turns sampling on, and matching exclusions keep
 * items unsampled.
 */
using Microsoft.ApplicationInsights.DataContracts;

namespace Oblatix.CyveTor.Server.AppInsights;

public class AppInsightsSamplingSettings
{
	public double? Percentage { get; set; }
	public string[]? ExcludedTypes { get; set; }
	public string[]? ExcludedCategories { get; set; }
	public SeverityLevel? ExcludedMinSeverityLevel { get; set; }
}
