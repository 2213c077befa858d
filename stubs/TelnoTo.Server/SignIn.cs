// Plain sign-in stand-in for the identity server behind AddApiAuthorization(): it serves the client's
// OIDC configuration, the discovery document, and authorize, token, userinfo and end-session
// endpoints that sign in the user named in the setting SignIn:UserName. There are no keys and no
// password store; tokens are unsigned and every address is built from the request.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

namespace TelnoTo.Server
{
    public static class SignIn
    {
        private const string Scope = "openid profile TelnoTo.ServerAPI";
        private const string SessionCookie = "telnoto.signin";

        public static void MapSignIn(this WebApplication app)
        {
            var userName = app.Configuration["SignIn:UserName"];
            var codes = new ConcurrentDictionary<string, (string ClientId, string Nonce)>();

            app.MapGet("/_configuration/{clientId}", (string clientId, HttpRequest request) => new Dictionary<string, string>
            {
                ["authority"] = Origin(request),
                ["client_id"] = clientId,
                ["redirect_uri"] = $"{Origin(request)}/authentication/login-callback",
                ["post_logout_redirect_uri"] = $"{Origin(request)}/authentication/logout-callback",
                ["response_type"] = "code",
                ["scope"] = Scope,
            });

            app.MapGet("/.well-known/openid-configuration", (HttpRequest request) => new Dictionary<string, object>
            {
                ["issuer"] = Origin(request),
                ["authorization_endpoint"] = $"{Origin(request)}/connect/authorize",
                ["token_endpoint"] = $"{Origin(request)}/connect/token",
                ["userinfo_endpoint"] = $"{Origin(request)}/connect/userinfo",
                ["end_session_endpoint"] = $"{Origin(request)}/connect/endsession",
                ["response_types_supported"] = new[] { "code" },
                ["scopes_supported"] = Scope.Split(' '),
            });

            // A session cookie stands for the sign-in: a silent request (prompt=none) without it is
            // refused, as it is after end-session.
            app.MapGet("/connect/authorize", (string client_id, string redirect_uri, string state, string nonce, string prompt, HttpContext context) =>
            {
                if (prompt == "none" && !context.Request.Cookies.ContainsKey(SessionCookie))
                    return Results.Redirect(QueryHelpers.AddQueryString(redirect_uri, new Dictionary<string, string> { ["error"] = "login_required", ["state"] = state }));

                context.Response.Cookies.Append(SessionCookie, "1");
                var code = Guid.NewGuid().ToString("N");
                codes[code] = (client_id, nonce);
                return Results.Redirect(QueryHelpers.AddQueryString(redirect_uri, new Dictionary<string, string> { ["code"] = code, ["state"] = state }));
            });

            app.MapPost("/connect/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                // Only the code is checked here. The IdentityServer token endpoint also checks
                // client_id, redirect_uri and the PKCE code_verifier before it issues tokens.
                if (!codes.TryRemove(form["code"].ToString(), out var grant))
                    return Results.BadRequest(new { error = "invalid_grant" });

                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var claims = new Dictionary<string, object>
                {
                    ["iss"] = Origin(request),
                    ["aud"] = grant.ClientId,
                    ["sub"] = userName,
                    ["name"] = userName,
                    ["iat"] = now,
                    ["nbf"] = now,
                    ["exp"] = now + 3600,
                };
                if (grant.Nonce != null)
                    claims["nonce"] = grant.Nonce;

                return Results.Ok(new Dictionary<string, object>
                {
                    ["id_token"] = $"{Encode(new { alg = "none", typ = "JWT" })}.{Encode(claims)}.",
                    ["access_token"] = Guid.NewGuid().ToString("N"),
                    ["token_type"] = "Bearer",
                    ["expires_in"] = 3600,
                    ["scope"] = Scope,
                });
            });

            // This ignores the access token. IdentityServer's userinfo endpoint refuses a request
            // that has no valid bearer token.
            app.MapGet("/connect/userinfo", () => new { sub = userName, name = userName });

            app.MapGet("/connect/endsession", (string post_logout_redirect_uri, string state, HttpContext context) =>
            {
                context.Response.Cookies.Delete(SessionCookie);
                return Results.Redirect(QueryHelpers.AddQueryString(post_logout_redirect_uri, "state", state ?? ""));
            });
        }

        public static string Origin(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";

        private static string Encode(object value) => WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(value)));
    }
}
