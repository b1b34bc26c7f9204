extern alias app;
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using FhirStandIn.Testing;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace SmartFhirApp.Api.Tests;

using app::SmartFhirApp.Api.Services;
using Program = app::Program;

/// <summary>
/// The SMART flow against the FHIR stand-in: each test has its own stand-in and program.
/// </summary>
public class SmartFlowTests : IAsyncLifetime
{
    private FhirStandInHost _fhir = null!;
    private WebApplicationFactory<Program> _factory = null!;
    /// <summary>
    /// Client for the program's in-memory server; it does not follow redirects, so 302 answers and
    /// their Location headers stay visible.
    /// </summary>
    private HttpClient _app = null!;
    // Plays the browser at the sign-in: the stand-in's redirect back is followed by hand.
    private readonly HttpClient _browser = new(new HttpClientHandler { AllowAutoRedirect = false });

    public async Task InitializeAsync()
    {
        _fhir = await FhirStandInHost.StartAsync();
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
            .UseSetting("Smart:ClientId", "test-client")
            .UseSetting("Smart:ClientSecret", "test-secret")
            .UseSetting("Smart:RedirectUri", "http://localhost/api/smart/callback")
            .UseSetting("Smart:FhirBaseUrl", _fhir.FhirBaseUrl));
        _app = Client(_factory);
        // p1 is written with PUT so its id is fixed and can be used as the launch context and
        // checked in the dashboard.
        using var fhir = _fhir.CreateFhirClient();
        (await fhir.PutAsJsonAsync("Patient/p1", new { resourceType = "Patient", id = "p1", name = new[] { new { given = new[] { "Ada" }, family = "Lovelace" } } })).EnsureSuccessStatusCode();
        (await fhir.PostAsJsonAsync("Condition", new { resourceType = "Condition", subject = new { reference = "Patient/p1" }, code = new { text = "Diabetes mellitus type 2" } })).EnsureSuccessStatusCode();
    }

    public async Task DisposeAsync()
    {
        _factory.Dispose();
        await _fhir.DisposeAsync();
    }

    [Fact]
    public async Task Ehr_launch_signs_in_and_the_app_page_shows_the_dashboard_with_the_local_rule_alert()
    {
        Assert.Contains("/api/smart/launch", await _app.GetStringAsync("/"));

        var launch = JsonNode.Parse(await _app.GetStringAsync($"/api/smart/launch?iss={Uri.EscapeDataString(_fhir.FhirBaseUrl)}&launch=p1"))!;
        var appPage = await SignInAsync(_app, launch["authorizeUrl"]!.ToString());
        // The app page the callback redirects to must call the dashboard route.
        Assert.Contains("/api/smart/dashboard", await _app.GetStringAsync(appPage));

        var dashboard = await DashboardAsync(_app, appPage);
        Assert.Equal("Ada Lovelace", dashboard["patient"]!["name"]!.ToString());
        // This alert text comes from the program's local rule over an active diabetes diagnosis.
        Assert.Contains(dashboard["cdsAlerts"]!.AsArray(), a => a!["detail"]!.ToString() == "Active diabetes diagnosis on record.");
        // A positive score shows the seeded condition counted toward the computed risk.
        Assert.True(dashboard["computedRisk"]!["score"]!.GetValue<int>() > 0);
    }

    [Fact]
    public async Task An_inactive_diabetes_diagnosis_raises_no_diabetes_alert()
    {
        using var fhir = _fhir.CreateFhirClient();
        (await fhir.PutAsJsonAsync("Patient/p2", new { resourceType = "Patient", id = "p2" })).EnsureSuccessStatusCode();
        (await fhir.PostAsJsonAsync("Condition", new { resourceType = "Condition", subject = new { reference = "Patient/p2" }, code = new { text = "Diabetes mellitus type 2" }, clinicalStatus = new { text = "inactive" } })).EnsureSuccessStatusCode();

        var launch = JsonNode.Parse(await _app.GetStringAsync($"/api/smart/launch?iss={Uri.EscapeDataString(_fhir.FhirBaseUrl)}&launch=p2"))!;
        var dashboard = await DashboardAsync(_app, await SignInAsync(_app, launch["authorizeUrl"]!.ToString()));

        // p2 has only this one condition, so it is the first entry.
        Assert.Equal("inactive", dashboard["conditions"]![0]!["clinicalStatus"]!.ToString());
        Assert.DoesNotContain(dashboard["cdsAlerts"]!.AsArray(), a => a!["detail"]!.ToString() == "Active diabetes diagnosis on record.");
    }

    [Fact]
    public async Task Login_redirects_to_the_sign_in_of_the_configured_server()
    {
        // Without a launch, login is a direct 302 to the configured server's authorize endpoint.
        var login = await _app.GetAsync("/api/smart/login");

        Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
        Assert.StartsWith(_fhir.BaseUrl + "/oauth2/authorize?", login.Headers.Location!.ToString());
        var dashboard = await DashboardAsync(_app, await SignInAsync(_app, login.Headers.Location!.ToString()));
        Assert.Equal("p1", dashboard["patient"]!["id"]!.ToString());
    }

    [Fact]
    public async Task Callback_with_an_error_or_a_failed_exchange_goes_back_to_the_launch_page()
    {
        // An error sent back by the sign-in is passed on unchanged to the launch page.
        var denied = await _app.GetAsync("/api/smart/callback?error=access_denied");
        Assert.Equal("/launch.html?error=access_denied", denied.Headers.Location!.ToString());

        var authorizeUrl = (await _app.GetAsync("/api/smart/login")).Headers.Location!.ToString();
        var state = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(new Uri(authorizeUrl).Query)["state"];
        var failed = await _app.GetAsync($"/api/smart/callback?code=wrong&state={state}");
        // The error text is URL-escaped, hence %20 for the spaces.
        Assert.StartsWith("/launch.html?error=Token%20exchange%20failed", failed.Headers.Location!.ToString());
    }

    [Fact]
    public async Task Dashboard_answers_401_for_a_missing_unknown_or_expired_session()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, (await _app.GetAsync("/api/smart/dashboard")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _app.GetAsync("/api/smart/dashboard?session=unknown")).StatusCode);

        var appPage = await SignInAsync(_app, (await _app.GetAsync("/api/smart/login")).Headers.Location!.ToString());
        // Everything after "session=" is taken as the id, which assumes the session is the last
        // query parameter of the app page address.
        var sessionId = appPage[(appPage.IndexOf("session=") + "session=".Length)..];
        // The session is expired by setting ExpiresAt one minute in the past on the service
        // resolved from the factory's container; the test relies on that being the instance the
        // dashboard route consults.
        _factory.Services.GetRequiredService<ISmartLaunchService>().GetSession(sessionId)!.ExpiresAt = DateTimeOffset.UtcNow.AddMinutes(-1);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _app.GetAsync($"/api/smart/dashboard?session={sessionId}")).StatusCode);
    }

    [Fact]
    public async Task Dashboard_reads_the_patient_by_id_and_searches_each_type_when_everything_lacks_the_patient()
    {
        var app = Client(_factory.WithWebHostBuilder(builder => builder.ConfigureTestServices(services =>
            services.ConfigureHttpClientDefaults(http => http.AddHttpMessageHandler(() => new EverythingWithoutPatient())))));

        // Sign-in and dashboard both run on the derived host, since a session created on one host
        // is not expected on the other.
        var dashboard = await DashboardAsync(app, await SignInAsync(app, (await app.GetAsync("/api/smart/login")).Headers.Location!.ToString()));

        Assert.Equal("Ada Lovelace", dashboard["patient"]!["name"]!.ToString());
        // The condition can only come from the per-type search, because the rewritten $everything
        // answer is an empty Bundle.
        Assert.Equal("Diabetes mellitus type 2", dashboard["conditions"]![0]!["display"]!.ToString());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Dashboard_reads_every_page_of_everything_and_of_each_search(bool everythingIsPaged)
    {
        using var fhir = _fhir.CreateFhirClient();
        for (var i = 0; i < 100; i++)
            (await fhir.PostAsJsonAsync("Condition", new { resourceType = "Condition", subject = new { reference = "Patient/p1" }, code = new { text = "Hypertension" } })).EnsureSuccessStatusCode();
        var app = Client(_factory.WithWebHostBuilder(builder => builder.ConfigureTestServices(services =>
            services.ConfigureHttpClientDefaults(http => http.AddHttpMessageHandler(() => everythingIsPaged ? new PagedEverything() : new EverythingWithoutPatient())))));

        var dashboard = await DashboardAsync(app, await SignInAsync(app, (await app.GetAsync("/api/smart/login")).Headers.Location!.ToString()));

        // Either path must gather all 101: with PagedEverything through the $everything next link
        // and then the search's own next links, otherwise through the per-type search's next
        // links.
        Assert.Equal(101, dashboard["conditions"]!.AsArray().Count);
    }

    [Fact]
    public void A_decimal_value_reads_the_same_under_a_comma_culture()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // The value is a JSON number, and 37.5 must come out under a culture whose decimal
            // separator is a comma, so the mapper must not read the number through the current
            // culture.
            Assert.Equal(37.5, FhirBundleMapper.MapObservation(JsonNode.Parse("""{"valueQuantity":{"value":37.5}}""")!.AsObject()).ValueNumeric);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// Used for the main and the derived factories alike, so every program client leaves redirects
    /// unfollowed.
    /// </summary>
    private static HttpClient Client(WebApplicationFactory<Program> factory) =>
        factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>Goes through the sign-in and the callback; returns the app page address the callback redirects to.</summary>
    private async Task<string> SignInAsync(HttpClient app, string authorizeUrl)
    {
        var approved = await _browser.GetAsync(authorizeUrl);
        // Only the path and query are sent, since the in-memory client has its own base address
        // and the host in the redirect URI is never contacted.
        var callback = await app.GetAsync(approved.Headers.Location!.PathAndQuery);
        Assert.Equal(HttpStatusCode.Redirect, callback.StatusCode);
        // A successful callback creates a session and puts its id into the app page address.
        Assert.StartsWith("/index.html?session=", callback.Headers.Location!.ToString());
        return callback.Headers.Location!.ToString();
    }

    private static async Task<JsonNode> DashboardAsync(HttpClient app, string appPage)
    {
        // The query of the app page address, from its '?' on, carries the session to the dashboard
        // route.
        var response = await app.GetAsync("/api/smart/dashboard" + appPage[appPage.IndexOf('?')..]);
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }

    /// <summary>Answers $everything with a Bundle that holds no Patient.</summary>
    private sealed class EverythingWithoutPatient : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            request.RequestUri!.AbsolutePath.EndsWith("/$everything")
                ? Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("""{"resourceType":"Bundle","entry":[]}""") })
                : base.SendAsync(request, cancellationToken);
    }

    /// <summary>Answers $everything with a first page that holds only the Patient; its next link is the Condition search.</summary>
    private sealed class PagedEverything : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            request.RequestUri!.AbsolutePath.EndsWith("/$everything")
                ? Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent($$$"""{"resourceType":"Bundle","entry":[{"resource":{"resourceType":"Patient","id":"p1"}}],"link":[{"relation":"next","url":"{{{request.RequestUri.AbsoluteUri.Replace("Patient/p1/$everything", "Condition?patient=p1")}}}"}]}""") })
                : base.SendAsync(request, cancellationToken);
    }
}
