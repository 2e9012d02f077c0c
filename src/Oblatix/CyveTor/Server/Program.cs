using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.ActiveDirectory;
using Oblatix.CyveTor.Server.AppInsights;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Plugins.CyveTorWebPlugin;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.PrimaryTeams;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Server.Ui;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.Users;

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
    container.RegisterType<UserService>().AsSelf().As<IUserService>().SingleInstance();
    container.RegisterType<UserDatabase>().As<IUserDatabase>().SingleInstance();
    container.RegisterType<TimelineService>().As<ITimelineService>().SingleInstance();
    container.RegisterType<WindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
    container.RegisterType<UserAccessor>().As<IUserAccessor>().As<IAuthorizationTokenAccessor>().SingleInstance();
    container.RegisterType<TeamMembersChecker>();
    container.RegisterType<VisibleUsersChecker>();
    container.RegisterType<UserContextScopeFactory>().As<IUserContextScopeFactory>().SingleInstance();
    container.RegisterType<MultitenancySettings>().As<IMultitenancySettings>().SingleInstance();
    container.RegisterTypes(typeof(ServerRoleDatabase), typeof(TeamDatabase), typeof(LeaveService), typeof(LeaveTypeDatabase), typeof(AnnualLeaveDatabase),
        typeof(NotificationService), typeof(TagCombinationListDatabase), typeof(AssignmentUpdaterFactory), typeof(ScreenshotsDiagnosticsService),
        typeof(PasswordHasher), typeof(TokenGenerator), typeof(ServerTagTimelineService), typeof(TagImportService), typeof(TimelineLockService)).SingleInstance();
    container.RegisterModule<MyTimelinesModule>();
    container.RegisterInstance(TimeProvider.System);
    container.RegisterActiveDirectory();
    container.Register(a => a.Resolve<TeamDatabase>().Saved);
    container.RegisterPrimaryTeams();
    container.RegisterType<PrimaryTeamsStartupService>().As<IStartupService>().SingleInstance();
});
builder.Services.AddHostedService<StartupServicesHost>();

builder.Services.AddControllers(options => options.Filters.Add<ExceptionStatusCodeFilter>()).AddNewtonsoftJson();
// After the Newtonsoft JSON setup, which takes the System.Text.Json formatters out.
builder.Services.Configure<MvcOptions>(options => options.OutputFormatters.Insert(0, UiRequestJsonOutputFormatter.Default));
builder.Services.AddHttpContextAccessor();
builder.Services.AddAuthentication(BasicSignInHandler.SchemeName).AddScheme<AuthenticationSchemeOptions, BasicSignInHandler>(BasicSignInHandler.SchemeName, null);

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
TripleDesCipher.SetKey(Convert.FromBase64String(builder.Configuration["TripleDesCipher:Key"]!), Convert.FromBase64String(builder.Configuration["TripleDesCipher:Iv"]!));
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
