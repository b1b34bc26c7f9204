/*
 * Runs a SMART on FHIR authorization-code launch in two calls that share the memory cache.
 * BuildAuthorizeRedirectAsync reads the server's SMART configuration and caches the pending launch
 * under a random state for ten minutes. It then returns the authorize URL, with PKCE when the
 * server offers S256. HandleCallbackAsync consumes that state once, posts the code to the cached
 * token endpoint, and caches a SmartSession under a new id, which it returns. GetSession looks
 * that id up later.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using SmartFhirApp.Api.Models;

namespace SmartFhirApp.Api.Services;

public class SmartLaunchService : ISmartLaunchService
{
    /// <summary>
    /// What a launch leaves for its callback, kept under its state.
    /// </summary>
    private record PendingLaunch(string FhirBaseUrl, string TokenEndpoint, string? CodeVerifier);

    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Holds pending launches under "smart-state:" keys and sessions under "smart-session:" keys,
    /// told apart only by prefix.
    /// </summary>
    private readonly IMemoryCache _cache;
    private readonly IOptions<SmartOptions> _options;

    public SmartLaunchService(IHttpClientFactory httpClientFactory, IMemoryCache cache, IOptions<SmartOptions> options)
    {
        _httpClientFactory = httpClientFactory;
        _cache = cache;
        _options = options;
    }

    public async Task<string> BuildAuthorizeRedirectAsync(string? iss, string? launch)
    {
        var options = _options.Value;
        // An EHR launch names its FHIR server and launch context; a standalone launch uses the configured server.
        var isEhrLaunch = !string.IsNullOrEmpty(iss) && !string.IsNullOrEmpty(launch);
        // iss is taken only when launch is also given; otherwise the configured server is used,
        // even when iss was sent.
        var fhirBaseUrl = isEhrLaunch ? iss! : options.FhirBaseUrl;

        var client = _httpClientFactory.CreateClient();
        var config = JsonNode.Parse(await client.GetStringAsync($"{fhirBaseUrl.TrimEnd('/')}/.well-known/smart-configuration"))
            ?? throw new InvalidOperationException("Empty SMART configuration.");
        var authorizeEndpoint = config["authorization_endpoint"]?.ToString()
            ?? throw new InvalidOperationException("The SMART configuration has no authorization_endpoint.");
        var tokenEndpoint = config["token_endpoint"]?.ToString()
            ?? throw new InvalidOperationException("The SMART configuration has no token_endpoint.");
        // PKCE is used only when the server lists S256; a missing or non-array entry means no
        // challenge and no verifier.
        var supportsPkce = config["code_challenge_methods_supported"] is JsonArray methods && methods.Any(m => m?.ToString() == "S256");

        // This gives 32 hex digits with no dashes, and the value keys the pending launch.
        var state = Guid.NewGuid().ToString("N");
        var query = new Dictionary<string, string?>
        {
            ["response_type"] = "code",
            ["client_id"] = options.ClientId,
            ["redirect_uri"] = options.RedirectUri,
            ["scope"] = options.Scopes,
            ["state"] = state,
            ["aud"] = fhirBaseUrl
        };
        if (isEhrLaunch) query["launch"] = launch;

        string? codeVerifier = null;
        if (supportsPkce)
        {
            // 32 random bytes give a 43-character base64url verifier without padding.
            codeVerifier = Base64UrlTextEncoder.Encode(RandomNumberGenerator.GetBytes(32));
            // The S256 challenge is the base64url SHA-256 of the verifier's ASCII bytes; only the
            // verifier is cached.
            query["code_challenge"] = Base64UrlTextEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)));
            query["code_challenge_method"] = "S256";
        }

        // The callback needs the server, token endpoint and verifier from here; after ten minutes
        // the entry expires and the callback reports an unknown state.
        _cache.Set($"smart-state:{state}", new PendingLaunch(fhirBaseUrl, tokenEndpoint, codeVerifier), TimeSpan.FromMinutes(10));
        return QueryHelpers.AddQueryString(authorizeEndpoint, query);
    }

    public async Task<string> HandleCallbackAsync(string? code, string? state)
    {
        if (string.IsNullOrEmpty(code))
            throw new InvalidOperationException("The callback has no authorization code.");
        // A state is used once.
        if (string.IsNullOrEmpty(state) || !_cache.TryGetValue($"smart-state:{state}", out PendingLaunch? pending) || pending is null)
            throw new InvalidOperationException("Unknown or expired launch state.");
        // The entry is removed before the token request, so a second callback with the same state
        // fails even when this exchange fails.
        _cache.Remove($"smart-state:{state}");

        var options = _options.Value;
        var form = new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code",
            ["code"] = code,
            ["redirect_uri"] = options.RedirectUri,
            ["client_id"] = options.ClientId
        };
        if (!string.IsNullOrEmpty(options.ClientSecret)) form["client_secret"] = options.ClientSecret;
        // This is set only when the authorize step sent a challenge for the server to check.
        if (pending.CodeVerifier is not null) form["code_verifier"] = pending.CodeVerifier;

        var response = await _httpClientFactory.CreateClient().PostAsync(pending.TokenEndpoint, new FormUrlEncodedContent(form));
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"Token exchange failed ({(int)response.StatusCode}): {body}");

        var token = JsonNode.Parse(body)!;
        // patient becomes empty when the answer has none; expires_in falls back to 3600 seconds
        // when it is missing or not an integer, so an answer of 300 expires five minutes from now.
        var session = new SmartSession
        {
            AccessToken = token["access_token"]?.ToString() ?? throw new InvalidOperationException("The token answer has no access_token."),
            FhirBaseUrl = pending.FhirBaseUrl,
            PatientId = token["patient"]?.ToString() ?? string.Empty,
            ExpiresAt = DateTimeOffset.UtcNow.AddSeconds(int.TryParse(token["expires_in"]?.ToString(), out var seconds) ? seconds : 3600)
        };

        var sessionId = Guid.NewGuid().ToString("N");
        // The absolute expiry equals the token's, so GetSession returns null once the token has
        // expired.
        _cache.Set($"smart-session:{sessionId}", session, session.ExpiresAt);
        return sessionId;
    }

    public SmartSession? GetSession(string sessionId) =>
        _cache.TryGetValue($"smart-session:{sessionId}", out SmartSession? session) ? session : null;
}
