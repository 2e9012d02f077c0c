// Stand-in for the sign-in service, which is not rebuilt here. It reads HTTP Basic credentials and
// signs the request in as that user name, through the server's own UserService; the password is
// not checked (that is the sign-in service's part). Without credentials there is no user.
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;

internal class BasicSignInHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public const string SchemeName = "Basic";

    private readonly UserService _userService;
    private readonly GlobalAppSettings _globalAppSettings;

    public BasicSignInHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, UserService userService, GlobalAppSettings globalAppSettings)
        : base(options, logger, encoder)
    {
        _userService = userService;
        _globalAppSettings = globalAppSettings;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!AuthenticationHeaderValue.TryParse(Request.Headers.Authorization, out var header) || header.Scheme != SchemeName || header.Parameter is null)
        {
            return AuthenticateResult.NoResult();
        }

        var username = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter)).Split(':')[0];
        var source = new SignInUser(_globalAppSettings.GetSnapshot().AuthenticationType(), username);
        var user = (await _userService.GetOrCreateUserAsync(source, Context.RequestAborted)).ServerUser;
        Context.Items[typeof(ServerUser)] = user;
        var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, user.Username), new Claim(ClaimTypes.NameIdentifier, user.UserId.ToString())], SchemeName);
        return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName));
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        Response.Headers.WWWAuthenticate = SchemeName;
        return base.HandleChallengeAsync(properties);
    }

    /// <summary>
    /// The signed-in name as a user of the configured authentication type, keyed by the name in lower case.
    /// </summary>
    private sealed class SignInUser(string userType, string username) : IUserSource
    {
        public string UserType => userType;

        public string UserKey => username.ToLowerInvariant();

        public string? Username => username;

        public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken) => Task.FromResult<UserDetails?>(new UserDetails(username));
    }
}
