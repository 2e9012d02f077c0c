using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.AppInsights;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.CyveTor.Server.Ui;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Mediator;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
builder.Host.ConfigureContainer<ContainerBuilder>(container =>
{
    container.RegisterType<GlobalAppSettings>().SingleInstance();
    container.Register(a => a.Resolve<GlobalAppSettings>().GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
    container.RegisterType<DocumentDatabase>().SingleInstance();
    container.RegisterType<RequestTypeCache>().SingleInstance();
    container.RegisterModule<ServiceRegistrationModule>();
    container.RegisterType<LicenseService>().As<ILicenseService>().SingleInstance();
    container.RegisterType<DocumentTagProvider>().SingleInstance();
    container.RegisterType<HashedWebCatApiKeyProvider>().SingleInstance();
    container.RegisterType<CloudWebCatApiKeyProvider>().SingleInstance();
    container.Register(a => a.Resolve<GlobalAppSettings>().GetSnapshot().MultitenancyEnabled()
        ? a.Resolve<CloudWebCatApiKeyProvider>()
        : (IWebCatApiKeyProvider)a.Resolve<HashedWebCatApiKeyProvider>()).SingleInstance();
});

builder.Services.AddControllers(options => options.OutputFormatters.Insert(0, UiRequestJsonOutputFormatter.Default));
builder.Services.AddAuthentication();

// No connection string is set and nothing probes the host, so no telemetry leaves the machine.
builder.Services.AddApplicationInsightsTelemetry(new ApplicationInsightsServiceOptions
{
    EnableAdaptiveSampling = false,
    EnableQuickPulseMetricStream = false,
    EnableHeartbeat = false,
    EnableAzureInstanceMetadataTelemetryModule = false,
});
builder.Services.Configure<AppInsightsSamplingSettings>(builder.Configuration.GetSection(nameof(AppInsightsSamplingSettings)));

XmlCipher.SetKey(Convert.FromBase64String(builder.Configuration["XmlCipher:Key"]!));
XmlCipher.SetIv(Convert.FromBase64String(builder.Configuration["XmlCipher:Iv"]!));
// The key storage resolves its settings and logging from the running program.
WebApplication? app = null;
var keyStorage = new ContainerBuilder();
keyStorage.RegisterType<FileXmlRepository>();
keyStorage.Register(_ => app!.Services.GetRequiredService<IGlobalAppSettingsSnapshot>());
keyStorage.Register(_ => app!.Services.GetRequiredService<ILoggerFactory>());
builder.Services.AddDataProtectionKeyStorage(keyStorage.Build());

app = builder.Build();
app.UseRouting();
app.UseAuthentication();
app.UseUi();
app.UseAuthorization();
app.MapControllers();
app.ConfigureAppInsights();
app.Run();
