/*
 * Stores a license description in the global client settings. A SpecificHostnames tag pair is
 * first checked against the license service and rejected if no record comes back. The pair's
 * description is then wrapped in a licensing DTO, validated, merged into the global dynamic
 * settings under a looked-up key, and committed through a global-scope updater.
 * ServiceRegistrationModule registers this updater and LicenseInfoProvider as Autofac singletons.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

internal class LicenseSettingsUpdater
{
	private readonly GlobalAppSettings _globalAppSettings;

	private readonly ILicenseService _licenseService;

	public LicenseSettingsUpdater(GlobalAppSettings globalAppSettings, ILicenseService licenseService)
	{
		_globalAppSettings = globalAppSettings;
		_licenseService = licenseService;
	}

	public async Task UpdateLicenseAsync(TagPair tagPair, CancellationToken cancellationToken = default(CancellationToken))
	{
		// Only SpecificHostnames pairs are checked against the license service; other kinds go
		// straight to validation.
		if (tagPair.Kind == TagKind.SpecificHostnames)
		{
			AttendanceRecord record = _licenseService.GetLicenseInfo(tagPair.Key, tagPair.Value);
			if (record == null)
			{
				throw new InvalidOperationException(StringLookup.Get(35682));
			}
		}
		ClientSettingsLicensingDto licensing = new ClientSettingsLicensingDto
		{
			License = tagPair.Describe()
		};
		ClientSettingsHelper.Validate(licensing);
		// Read, replace and commit all happen on one updater, which the using block disposes after
		// the commit or when any step throws.
		using (IGlobalAppSettingsUpdater updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false))
		{
			ClientSettings clientSettings = updater.GetClientSettings();
			// The with expression copies the settings record and replaces only Global, so its
			// other members carry over unchanged.
			updater.SetClientSettings(clientSettings with
			{
				Global = new DynamicSettings(clientSettings.Global).Update(StringLookup.Get(35677), licensing).Serialize()
			});
			await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
		}
	}
}

public class ServiceRegistrationModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<LicenseInfoProvider>().SingleInstance();
		builder.RegisterType<LicenseSettingsUpdater>().SingleInstance();
	}
}
