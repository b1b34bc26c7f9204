using FhirStandIn.Testing;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Data;
using Microsoft.Extensions.Hosting;

namespace TalriTor.API.Tests;

/// <summary>
/// Starts the real program against the test database and the record-server stand-in. The program
/// reads its settings from .env in the working directory, so the factory writes that file first.
/// </summary>
internal class TalriTorFactory(IDictionary<string, string> settings) : WebApplicationFactory<Program>
{
    public static readonly string ConnectionString =
        Environment.GetEnvironmentVariable("TALRITOR_TEST_CONNECTION")
        ?? "Host=127.0.0.1;Port=5432;Database=talritor_test;Username=talritor;Password=talritor";

    protected override IHost CreateHost(IHostBuilder builder)
    {
        var env = new Dictionary<string, string>
        {
            ["CONNECTION_STRING"] = ConnectionString,
            ["AUTH_PROVIDER"] = "jwt",
            ["JWT_ISSUER"] = "TalriTor",
            ["JWT_AUDIENCE"] = "TalriTorClients",
            ["JWT_KEY"] = "test-signing-key-of-at-least-32-characters",
        };
        foreach (var (key, value) in settings) env[key] = value;
        File.WriteAllLines(Path.Combine(Directory.GetCurrentDirectory(), ".env"),
            env.Select(e => $"{e.Key}={e.Value}"));
        return base.CreateHost(builder);
    }
}

/// <summary>The started program and stand-in, shared by the tests of the "api" collection.</summary>
public sealed class Api : IAsyncLifetime
{
    public FhirStandInHost StandIn { get; private set; } = null!;
    internal TalriTorFactory Factory { get; private set; } = null!;

    public HttpClient CreateClient() => Factory.CreateClient();

    public IServiceProvider Services => Factory.Services;

    public async Task InitializeAsync()
    {
        // Each run starts on an empty database, which the program's start fills. Npgsql reads the
        // program's timestamp switch once per process, so it is set before this first use.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        await using (var db = new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>()
            .UseNpgsql(TalriTorFactory.ConnectionString).Options))
            await db.Database.EnsureDeletedAsync();
        StandIn = await FhirStandInHost.StartAsync();
        Factory = new TalriTorFactory(new Dictionary<string, string>
        {
            ["MEDPLUM_BASE_URL"] = StandIn.BaseUrl,
            ["MEDPLUM_TOKEN_URL"] = StandIn.BaseUrl + "/oauth2/token",
            ["MEDPLUM_CLIENT_ID"] = "test-client",
            ["MEDPLUM_CLIENT_SECRET"] = "test-secret",
        });
        _ = Factory.Services;
    }

    public async Task DisposeAsync()
    {
        await Factory.DisposeAsync();
        await StandIn.DisposeAsync();
    }
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<Api> { }
