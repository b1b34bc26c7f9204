// The stand-in has a public Program too, so this program is referenced under the alias "app".
extern alias app;
using Microsoft.AspNetCore.Mvc.Testing;

namespace CDS.API.Tests;

using Program = app::Program;

public class StartupTests : IClassFixture<WebApplicationFactory<Program>>
{
    private readonly WebApplicationFactory<Program> _factory;

    public StartupTests(WebApplicationFactory<Program> factory) => _factory = factory;

    [Fact]
    public async Task Starts_and_serves_its_openapi_document()
    {
        var response = await _factory.CreateClient().GetAsync("/openapi/v1.json");

        response.EnsureSuccessStatusCode();
        Assert.Contains("\"openapi\"", await response.Content.ReadAsStringAsync());
    }
}
