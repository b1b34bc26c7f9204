using Microsoft.AspNetCore.Mvc.Testing;

namespace TalriTor.API.Tests;

/// <summary>
/// Starts the real program against the test database. The program reads its settings from .env
/// in the working directory, so the factory writes that file first.
/// </summary>
internal class TalriTorFactory : WebApplicationFactory<Program>
{
    public static readonly string ConnectionString =
        Environment.GetEnvironmentVariable("TALRITOR_TEST_CONNECTION")
        ?? "Host=127.0.0.1;Port=5432;Database=talritor_test;Username=talritor;Password=talritor";

    public TalriTorFactory() : this(new Dictionary<string, string>()) { }

    protected TalriTorFactory(IDictionary<string, string> settings)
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
    }
}

/// <summary>The started program, shared by the tests of the "api" collection.</summary>
public sealed class Api : IDisposable
{
    internal TalriTorFactory Factory { get; } = new();

    public HttpClient CreateClient() => Factory.CreateClient();

    public IServiceProvider Services => Factory.Services;

    public void Dispose() => Factory.Dispose();
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<Api> { }
