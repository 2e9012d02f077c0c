using Microsoft.AspNetCore.Builder;
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared;
using Microsoft.Extensions.Options;

namespace Oblatix.CyveTor.Server.AppInsights;

public static class AppInsightsConfigurationExtensions
{
	/// <summary>
	/// Configures Application Insights sampling if enabled.
	/// </summary>
	public static IApplicationBuilder ConfigureAppInsights(this IApplicationBuilder app)
	{
		// Check if manual sampling is enabled
		var settings = app.ApplicationServices.GetService<IOptions<AppInsightsSamplingSettings>>()!.Value;
		// A null or out-of-range percentage leaves sampling untouched, so the processor chain is
		// not rebuilt.
		if (settings.Percentage is >= 0 and <= 100)
		{
			var builder = app.ApplicationServices.GetService<TelemetryConfiguration>()!.DefaultTelemetrySink.TelemetryProcessorChainBuilder;

			// Add exclusions
			if (settings.ExcludedCategories != null || settings.ExcludedMinSeverityLevel.HasValue)
			{
				// Added before sampling so that excluded items already carry a sampling percentage
				// of 100 when the sampling processor sees them.
				builder.Use(next => new ExtendedSamplingTelemetryProcessor(next, settings.ExcludedCategories, settings.ExcludedMinSeverityLevel));
			}

			// The sampling processor takes excluded telemetry types as one semicolon-separated string,
			// for example "Event;Exception".
			var excludedTypes = settings.ExcludedTypes == null ? null : string.Join(";", settings.ExcludedTypes);
			builder
				.UseSampling(settings.Percentage!.Value, excludedTypes)
				.Build();

			// Note: adaptive sampling must be disabled, otherwise it will overlap
			var logger = app.ApplicationServices.GetService<ILoggerFactory>()!.CreateLogger(typeof(AppInsightsConfigurationExtensions).FullName);
			// The message is logged only when sampling is configured.
			logger.LogInformation($"Sampling enabled: {settings.ToJson()}");
		}

		return app;
	}
}
