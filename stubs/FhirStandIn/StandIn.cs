// Stand-in for the FHIR R4 server and its OAuth sign-in, used for local runs and tests: the routes.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Primitives;

namespace FhirStandIn;

public static class StandIn
{
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var store = new ResourceStore();
        var signIn = new SignIn(app.Configuration, store);
        string Base(HttpRequest request) => SignIn.BaseUrl(request);

        app.MapGet("/.well-known/openid-configuration", (HttpRequest request) => Results.Json(new
        {
            issuer = Base(request),
            authorization_endpoint = Base(request) + "/oauth2/authorize",
            token_endpoint = Base(request) + "/oauth2/token",
            jwks_uri = Base(request) + "/.well-known/jwks.json",
            response_types_supported = new[] { "code" },
            grant_types_supported = new[] { "authorization_code", "client_credentials" },
            id_token_signing_alg_values_supported = new[] { "RS256" },
            code_challenge_methods_supported = new[] { "S256" }
        }));
        app.MapGet("/.well-known/jwks.json", signIn.Jwks);
        app.MapGet("/fhir/R4/.well-known/smart-configuration", (HttpRequest request) => Results.Json(new
        {
            authorization_endpoint = Base(request) + "/oauth2/authorize",
            token_endpoint = Base(request) + "/oauth2/token",
            grant_types_supported = new[] { "authorization_code", "client_credentials" },
            code_challenge_methods_supported = new[] { "S256" }
        }));
        app.MapGet("/oauth2/authorize", signIn.Authorize);
        app.MapPost("/oauth2/token", signIn.Token);

        var fhir = app.MapGroup("/fhir/R4").AddEndpointFilter(async (context, next) =>
            await signIn.Accepts(context.HttpContext.Request) ? await next(context) : Results.Unauthorized());

        fhir.MapPost("/{type}", async (string type, HttpRequest request) =>
        {
            if (await ReadResource(request) is not JsonObject resource)
                return Results.BadRequest();
            var (saved, _) = store.Save(type, null, resource);
            // A create here answers 201 with the stored resource and no Location header, while the
            // FHIR RESTful API requires a create to return a Location header naming the new id and
            // version.
            return Fhir(saved, 201);
        });
        fhir.MapPut("/{type}/{id}", async (string type, string id, HttpRequest request) =>
        {
            if (await ReadResource(request) is not JsonObject resource)
                return Results.BadRequest();
            var (saved, created) = store.Save(type, id, resource);
            return Fhir(saved, created ? 201 : 200);
        });
        fhir.MapGet("/{type}/{id}", (string type, string id) =>
            store.Read(type, id) is { } resource ? Fhir(resource) : Results.NotFound());
        fhir.MapDelete("/{type}/{id}", (string type, string id) =>
            store.Delete(type, id) ? Results.NoContent() : Results.NotFound());

        fhir.MapGet("/{type}", (string type, HttpRequest request) =>
        {
            var query = request.Query;
            var found = store.Where(r => (string?)r["resourceType"] == type
                && (!query.ContainsKey("_id") || query["_id"].ToString().Split(',').Contains((string?)r["id"]))
                && (!query.ContainsKey("subject") || Reference(r["subject"]) == PatientReference(query["subject"]))
                && (!query.ContainsKey("patient") || (Reference(r["patient"]) ?? Reference(r["subject"])) == PatientReference(query["patient"])));
            var bundle = new JsonObject { ["resourceType"] = "Bundle", ["type"] = "searchset", ["total"] = found.Count };
            if (query["_summary"] == "count")
                return Fhir(bundle);

            var count = int.TryParse(query["_count"], out var c) && c > 0 ? c : 20;
            var offset = int.TryParse(query["_offset"], out var o) && o > 0 ? o : 0;
            bundle["entry"] = Entries(request, found.Skip(offset).Take(count));
            if (offset + count < found.Count)
            {
                var next = QueryString.Create(query.Where(p => p.Key != "_offset").Append(new("_offset", (offset + count).ToString())));
                bundle["link"] = new JsonArray(new JsonObject { ["relation"] = "next", ["url"] = $"{Base(request)}/fhir/R4/{type}{next}" });
            }
            return Fhir(bundle);
        });

        // The patient and every stored resource that references it anywhere.
        fhir.MapGet("/Patient/{id}/$everything", (string id, HttpRequest request) =>
        {
            if (store.Read("Patient", id) is not { } patient)
                return Results.NotFound();
            var related = store.Where(r => References(r, "Patient/" + id));
            return Fhir(new JsonObject
            {
                ["resourceType"] = "Bundle", ["type"] = "searchset", ["total"] = related.Count + 1,
                ["entry"] = Entries(request, related.Prepend(patient))
            });
        });
        return app;
    }

    private static async Task<JsonNode?> ReadResource(HttpRequest request)
    {
        try { return await JsonNode.ParseAsync(request.Body); }
        catch (JsonException) { return null; }
    }

    private static IResult Fhir(JsonNode body, int status = 200) =>
        Results.Content(body.ToJsonString(), "application/fhir+json", null, status);

    private static JsonArray Entries(HttpRequest request, IEnumerable<JsonObject> resources) =>
        new(resources.Select(r => (JsonNode)new JsonObject
        {
            ["fullUrl"] = $"{SignIn.BaseUrl(request)}/fhir/R4/{r["resourceType"]}/{r["id"]}", ["resource"] = r
        }).ToArray());

    private static string? Reference(JsonNode? node) => node is JsonObject obj && obj["reference"] is JsonValue value ? value.ToString() : null;

    // A bare id names a Patient: "123" means "Patient/123".
    private static string PatientReference(StringValues value) => value.ToString().Contains('/') ? value.ToString() : "Patient/" + value;

    private static bool References(JsonNode? node, string reference) => node switch
    {
        JsonObject obj => obj.Any(p => p.Key == "reference" && p.Value is JsonValue v && v.ToString() == reference || References(p.Value, reference)),
        JsonArray array => array.Any(item => References(item, reference)),
        _ => false
    };
}
