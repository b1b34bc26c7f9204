// Stand-in for the FHIR R4 server and its OAuth sign-in, used for local runs and tests: starts it in-process on a free port for a test.
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Builder;

namespace FhirStandIn.Testing;

public sealed class FhirStandInHost : IAsyncDisposable
{
    private readonly WebApplication _app;

    private FhirStandInHost(WebApplication app)
    {
        _app = app;
        BaseUrl = app.Urls.First().TrimEnd('/');
    }

    public string BaseUrl { get; }
    public string FhirBaseUrl => BaseUrl + "/fhir/R4/";

    /// <summary>Starts the stand-in with a test client "test-client"/"test-secret" (any redirect URI) and AccessToken "test-access-token";
    /// each "Key=Value" in settings is added on top. The content root is an empty folder, so no appsettings.json is read.</summary>
    public static async Task<FhirStandInHost> StartAsync(params string[] settings)
    {
        var contentRoot = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "FhirStandIn")).FullName;
        string[] defaults = ["urls=http://127.0.0.1:0", "AccessToken=test-access-token", "Clients:0:ClientId=test-client", "Clients:0:ClientSecret=test-secret"];
        var app = StandIn.Build([$"--contentRoot={contentRoot}", .. defaults.Concat(settings).Select(s => "--" + s)]);
        await app.StartAsync();
        return new FhirStandInHost(app);
    }

    public HttpClient CreateFhirClient()
    {
        var client = new HttpClient { BaseAddress = new Uri(FhirBaseUrl) };
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _app.Configuration["AccessToken"]);
        return client;
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
