// Stand-in for the FHIR R4 server and its OAuth sign-in, used for local runs and tests: authorize, token and token checks.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace FhirStandIn;

public class Client
{
    public string ClientId { get; set; } = "";
    public string? ClientSecret { get; set; }
    public string[] RedirectUris { get; set; } = [];
    // The "role" claim of the tokens issued to this client (TalriTor.API's patient routes read it)
    public string? Role { get; set; }
}

public class SignIn(IConfiguration configuration, ResourceStore store)
{
    private record Grant(string ClientId, string RedirectUri, string Scope, string? Patient, string? Audience, string? CodeChallenge);

    private static readonly JsonSerializerOptions SkipNulls = new() { DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };
    private readonly RSA _rsa = RSA.Create(2048);
    private readonly string _keyId = Guid.NewGuid().ToString("N");
    private readonly JsonWebTokenHandler _tokens = new();
    private readonly ConcurrentDictionary<string, Grant> _codes = new();
    private readonly Client[] _clients = configuration.GetSection("Clients").Get<Client[]>() ?? [];

    private SigningCredentials Credentials => new(new RsaSecurityKey(_rsa) { KeyId = _keyId }, SecurityAlgorithms.RsaSha256);

    public object Jwks()
    {
        var key = _rsa.ExportParameters(false);
        return new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = _keyId, n = Base64UrlEncoder.Encode(key.Modulus), e = Base64UrlEncoder.Encode(key.Exponent) } } };
    }

    /// <summary>Approves at once: redirects to redirect_uri with a one-time code and the state.</summary>
    public IResult Authorize(HttpRequest request)
    {
        var query = request.Query;
        var client = _clients.FirstOrDefault(c => c.ClientId == query["client_id"]);
        if (client is null)
            return Error("invalid_client");
        string redirectUri = query["redirect_uri"].ToString();
        if (redirectUri == "" || client.RedirectUris.Length > 0 && !client.RedirectUris.Contains(redirectUri))
            return Error("invalid_request");

        // The patient context comes from the launch value, else the first stored patient.
        var patient = query["launch"].FirstOrDefault(l => l != "") ?? (string?)store.Where(r => (string?)r["resourceType"] == "Patient").FirstOrDefault()?["id"];
        var code = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
        _codes[code] = new Grant(client.ClientId, redirectUri, query["scope"].ToString(), patient, query["aud"].FirstOrDefault(), query["code_challenge"].FirstOrDefault());

        var redirect = QueryHelpers.AddQueryString(redirectUri, "code", code);
        return Results.Redirect(query.ContainsKey("state") ? QueryHelpers.AddQueryString(redirect, "state", query["state"].ToString()) : redirect);
    }

    /// <summary>Form-encoded token request: client_credentials, or authorization_code (with code_verifier where the code had a challenge).</summary>
    public async Task<IResult> Token(HttpRequest request)
    {
        var form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
        var client = _clients.FirstOrDefault(c => c.ClientId == form["client_id"]);
        if (client is null || !string.IsNullOrEmpty(client.ClientSecret) && client.ClientSecret != form["client_secret"])
            return Error("invalid_client");

        switch (form["grant_type"].ToString())
        {
            case "client_credentials":
                return Issue(request, client, form["scope"].ToString(), null, null);
            case "authorization_code":
                // The challenge is always checked as S256, whatever code_challenge_method was
                // sent; an OAuth server treats a missing method as plain and compares the verifier
                // unhashed.
                if (!_codes.TryRemove(form["code"].ToString(), out var grant) || grant.ClientId != client.ClientId || grant.RedirectUri != form["redirect_uri"]
                    || grant.CodeChallenge is not null && grant.CodeChallenge != Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))))
                    return Error("invalid_grant");
                return Issue(request, client, grant.Scope, grant.Patient, grant.Audience);
            default:
                return Error("unsupported_grant_type");
        }
    }

    /// <summary>True for "Bearer X" where X is the fixed AccessToken of the settings or a token this sign-in issued and that has not expired.</summary>
    public async Task<bool> Accepts(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return false;
        var token = header["Bearer ".Length..].Trim();
        if (token == configuration["AccessToken"])
            return true;
        // Only signature and lifetime are checked; scope and patient claims never limit what a
        // token reaches, unlike a SMART server, which restricts access by them.
        var result = await _tokens.ValidateTokenAsync(token, new TokenValidationParameters
        {
            IssuerSigningKey = Credentials.Key, ValidateIssuer = false, ValidateAudience = false
        });
        return result.IsValid;
    }

    public static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";

    private IResult Issue(HttpRequest request, Client client, string scope, string? patient, string? audience)
    {
        var claims = new Dictionary<string, object> { ["sub"] = client.ClientId, ["client_id"] = client.ClientId, ["scope"] = scope };
        if (patient is not null)
            claims["patient"] = patient;
        if (client.Role is not null)
            claims["role"] = client.Role;
        var token = _tokens.CreateToken(new SecurityTokenDescriptor
        {
            Issuer = BaseUrl(request), Audience = audience ?? client.ClientId, Claims = claims,
            Expires = DateTime.UtcNow.AddHours(1), SigningCredentials = Credentials
        });
        return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600, scope, patient }, SkipNulls);
    }

    private static IResult Error(string error) => Results.Json(new { error }, statusCode: 400);
}
