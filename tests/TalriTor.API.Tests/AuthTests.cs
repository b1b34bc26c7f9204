/*
 * Exercises the API's sign-in endpoints and user registration end to end over HTTP. SignInHost is
 * a class fixture that first starts a FhirStandInHost and then an app instance pointed at that
 * host's base URL, with AUTH_PROVIDER set to "both". Tests that need the sign-in server use this
 * fixture, while the rest use the shared Api fixture of the "api" collection. A token comes from
 * the app's dev-token endpoint, from a code issued by the sign-in server, or from Auth.DevToken.
 * WithToken attaches it before a protected endpoint such as /api/Rules is called.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using FhirStandIn.Testing;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;
using TalriTor.API.DTOs;

namespace TalriTor.API.Tests;

/// <summary>The program with AUTH_PROVIDER=both and a stand-in of its own as the sign-in server.</summary>
public sealed class SignInHost : IAsyncLifetime
{
    public FhirStandInHost StandIn { get; private set; } = null!;
    internal WebApplicationFactory<Program> App { get; private set; } = null!;

    /// <summary>
    /// Builds an app whose sign-in settings all point at signInServer, but does not start it;
    /// WebApplicationFactory starts the host on first use of Services or CreateClient. The token
    /// URL is that base plus /oauth2/token, and the audience and client id are both "test-client",
    /// which Config_reports_the_sign_in_server expects back.
    /// </summary>
    internal static WebApplicationFactory<Program> Start(string authProvider, string signInServer) =>
        new TalriTorFactory(new Dictionary<string, string>
        {
            ["AUTH_PROVIDER"] = authProvider,
            ["KEYCLOAK_AUTHORITY"] = signInServer,
            ["KEYCLOAK_AUDIENCE"] = "test-client",
            ["KEYCLOAK_TOKEN_URL"] = signInServer + "/oauth2/token",
            ["KEYCLOAK_CLIENT_ID"] = "test-client",
            ["KEYCLOAK_CLIENT_SECRET"] = "test-secret",
        });

    public async Task InitializeAsync()
    {
        // The sign-in server has to be running first, because its BaseUrl goes into the app's
        // settings.
        StandIn = await FhirStandInHost.StartAsync();
        App = Start("both", StandIn.BaseUrl);
        // Reading Services forces the host to build and start now, so a startup failure fails the
        // fixture rather than the first test.
        _ = App.Services;
    }

    public async Task DisposeAsync()
    {
        // Disposed in reverse order of creation: the app goes before the server it points at.
        await App.DisposeAsync();
        await StandIn.DisposeAsync();
    }
}

/// <summary>
/// Besides its own SignInHost, the class receives the Api fixture of the "api" collection, which
/// every other test class in this document also uses.
/// </summary>
[Collection("api")]
public class AuthTests(Api api, SignInHost host) : IClassFixture<SignInHost>
{
    [Fact]
    public async Task Dev_token_is_accepted_by_authorized_endpoints()
    {
        // The dev-token endpoint is called without an Authorization header, and the token it
        // returns must then pass the app's own validation.
        var client = host.App.CreateClient();
        var token = await client.GetFromJsonAsync<TokenResponseDto>("/api/Auth/dev-token");

        (await client.WithToken(token!.AccessToken).GetAsync("/api/Rules")).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task Code_from_the_sign_in_server_is_exchanged_for_a_token_that_is_accepted()
    {
        // Auto-redirect is off so the redirect answer from the authorize endpoint is kept and its
        // Location header, which carries the code, can be read. The launch=pat-7 parameter sets
        // the patient that must come back through the exchanged token.
        var redirect = await new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }).GetAsync(
            host.StandIn.BaseUrl + "/oauth2/authorize?client_id=test-client&response_type=code&redirect_uri=http://localhost/cb&launch=pat-7");
        // ParseQuery reads the query string of the Location URI, including its leading question
        // mark, and the code value is taken from it.
        var code = QueryHelpers.ParseQuery(redirect.Headers.Location!.Query)["code"].ToString();
        var client = host.App.CreateClient();

        var response = await client.PostAsJsonAsync("/api/Auth/token", new { code, redirectUri = "http://localhost/cb" });
        var token = await response.Content.ReadFromJsonAsync<TokenResponseDto>();

        (await client.WithToken(token!.AccessToken).GetAsync("/api/Rules")).EnsureSuccessStatusCode();
        // WithToken changed the client's DefaultRequestHeaders, so this call still sends the
        // exchanged token, and launch-context must report the launch patient pat-7.
        Assert.Equal("pat-7", (await client.GetFromJsonAsync<LaunchContextResponseDto>("/api/Auth/launch-context"))!.PatientId);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("another-signing-key-of-at-least-32-characters")]
    public async Task Authorized_endpoints_refuse_a_missing_or_foreign_token(string? signingKey)
    {
        // Null sends no Authorization header. The other key signs a token whose signature the app
        // cannot check against its own key. Both cases must give 401.
        var client = host.App.CreateClient().WithToken(signingKey is null ? null : Auth.DevToken(signingKey));

        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/Rules")).StatusCode);
    }

    [Fact]
    public async Task Any_other_provider_signs_every_request_in_anonymously()
    {
        // A second app with provider "Local" lives only for this test and is disposed by await
        // using; /api/Rules must answer it without any token.
        await using var app = SignInHost.Start("Local", host.StandIn.BaseUrl);

        (await app.CreateClient().GetAsync("/api/Rules")).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task Config_reports_the_sign_in_server()
    {
        var config = await host.App.CreateClient().GetFromJsonAsync<AuthConfigResponseDto>("/api/Auth/config");

        // Authority must equal the sign-in server base URL that Start wrote into the settings.
        Assert.Equal(("both", host.StandIn.BaseUrl, "test-client"), (config!.AuthProvider, config.Authority, config.ClientId));
    }

    [Fact]
    public async Task Launch_context_is_read_from_the_token()
    {
        // Runs against the shared Api app. Auth.DevToken with its default key adds the Name claim
        // test-user and patient_id test-patient-123, and the endpoint must echo these back as User
        // and PatientId.
        var context = await api.CreateClient().WithToken(Auth.DevToken()).GetFromJsonAsync<LaunchContextResponseDto>("/api/Auth/launch-context");

        Assert.Equal(("test-user", "test-patient-123"), (context!.User, context.PatientId));
    }

    [Fact]
    public async Task Launch_is_accepted()
    {
        // Sent without a token; the answer must echo the patient from the body next to the status
        // accepted.
        var response = await api.CreateClient().PostAsJsonAsync("/api/Auth/launch", new { serverUrl = "http://fhir.test/R4", accessToken = "abc", patient = "pat-1" });

        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(("accepted", "pat-1"), (body.GetProperty("status").GetString(), body.GetProperty("patient").GetString()));
    }

    /// <summary>
    /// The defaults form a valid user, so each test changes only the fields it means to make
    /// invalid or duplicate.
    /// </summary>
    private static object NewUser(string username, string email, string password = "secret1", string gender = "female") =>
        new { firstName = "Ada", lastName = "Lovelace", username, mobileNumber = "555-0100", email, password, gender };

    [Fact]
    public async Task Registered_user_is_listed_and_read_by_id()
    {
        var client = api.CreateClient();
        // The name is u plus the first 12 hex digits of a new Guid, so neither the username nor
        // the email built from it was registered by earlier tests or runs.
        var name = "u" + Guid.NewGuid().ToString("N")[..12];

        var response = await client.PostAsJsonAsync("/api/Users/register", NewUser(name, name + "@example.org"));
        var created = await response.Content.ReadFromJsonAsync<UserResponseDto>();

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        // The Location header of the 201 answer is followed to read the user back by id.
        Assert.Equal(name, (await client.GetFromJsonAsync<UserResponseDto>(response.Headers.Location))!.Username);
        Assert.Contains(await client.GetFromJsonAsync<UserResponseDto[]>("/api/Users") ?? [], u => u.Id == created!.Id);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Register_refuses_a_taken_username_or_email(bool sameUsername)
    {
        var client = api.CreateClient();
        var name = "u" + Guid.NewGuid().ToString("N")[..12];
        await client.PostAsJsonAsync("/api/Users/register", NewUser(name, name + "@example.org"));

        // True reuses the username with a new email, and false reuses the email with a new
        // username; either collision must give 409 Conflict.
        var again = sameUsername ? NewUser(name, "other-" + name + "@example.org") : NewUser("other" + name, name + "@example.org");
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("/api/Users/register", again)).StatusCode);
    }

    [Fact]
    public async Task Register_refuses_an_invalid_user()
    {
        // The email, the password "123" and the gender "robot" are meant to fail validation, while
        // the fresh username passes.
        var response = await api.CreateClient().PostAsJsonAsync("/api/Users/register", NewUser("u" + Guid.NewGuid().ToString("N")[..12], "not-an-email", "123", "robot"));

        var errors = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("errors");
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // Order sorts the error keys, so the check does not depend on the order in which the API
        // lists them. Equal then requires exactly these three keys and no others.
        Assert.Equal(["Email", "Gender", "Password"], errors.EnumerateObject().Select(e => e.Name).Order());
    }
}
