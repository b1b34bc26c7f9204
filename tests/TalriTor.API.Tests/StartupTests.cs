/*
 * Checks that the program starts under the shared fixture and serves its Swagger document, whose
 * text contains the API title.
 */
namespace TalriTor.API.Tests;

[Collection("api")]
public class StartupTests(Api api)
{
    [Fact]
    public async Task Starts_and_serves_its_swagger_document()
    {
        var response = await api.CreateClient().GetAsync("/swagger/v1/swagger.json");

        response.EnsureSuccessStatusCode();
        Assert.Contains("TalriTor API", await response.Content.ReadAsStringAsync());
    }
}
