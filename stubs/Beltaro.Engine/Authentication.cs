// Stand-in for the maker's framework Beltaro.Engine: authentication providers, here the fixed bearer token
// of the setting Authentication:FixedProvider:Token.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Beltaro.Engine.AspNetCore.Authentication
{
    public class AuthenticationProviderBuilder(AuthenticationBuilder authentication, IConfiguration configuration)
    {
        public AuthenticationBuilder Authentication { get; } = authentication;
        public IConfiguration Configuration { get; } = configuration;
    }

    public static class AuthenticationExtensions
    {
        public static IServiceCollection AddAuthenticationProvider(this IServiceCollection services, IConfiguration configuration, Action<AuthenticationProviderBuilder> configure)
        {
            configure(new AuthenticationProviderBuilder(services.AddAuthentication(), configuration));
            services.AddAuthorization();
            return services;
        }
    }
}

namespace Beltaro.Engine.AspNetCore.Authentication.FixedToken
{
    public class FixedTokenOptions : AuthenticationSchemeOptions
    {
        public string? Token { get; set; }
    }

    public static class FixedTokenExtensions
    {
        public const string Scheme = "FixedToken";

        public static AuthenticationProviderBuilder AddFixedTokenProvider(this AuthenticationProviderBuilder provider)
        {
            var token = provider.Configuration["Authentication:FixedProvider:Token"];
            provider.Authentication.Services.Configure<AuthenticationOptions>(o => o.DefaultScheme ??= Scheme);
            provider.Authentication.AddScheme<FixedTokenOptions, FixedTokenHandler>(Scheme, o => o.Token = token);
            return provider;
        }
    }

    // Accepts "Authorization: Bearer <token>" when <token> equals the configured one.
    public class FixedTokenHandler(IOptionsMonitor<FixedTokenOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : AuthenticationHandler<FixedTokenOptions>(options, logger, encoder)
    {
        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string? header = Request.Headers.Authorization;
            if (string.IsNullOrEmpty(header) || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return Task.FromResult(AuthenticateResult.NoResult());
            if (string.IsNullOrEmpty(Options.Token) || header["Bearer ".Length..].Trim() != Options.Token)
                return Task.FromResult(AuthenticateResult.Fail("Invalid token"));
            var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, Scheme.Name)], Scheme.Name);
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name)));
        }
    }
}
