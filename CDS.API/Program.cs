/*
 * Configures the web host: controllers, OpenAPI in development only, settings bound from the
 * "Medplum" section, a typed HttpClient for FhirService, a scoped CDSService and a CORS policy for
 * two local front-end origins, then runs the middleware pipeline.
 */
using CDS.API.Services;
using Microsoft.Extensions.Options;
using CDS.API.Models;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();

builder.Services.AddOpenApi();

builder.Services.Configure<MedplumSettings>(
    builder.Configuration.GetSection("Medplum")
);

builder.Services.AddHttpClient<FhirService>((serviceProvider, client) =>
{
    var settings = serviceProvider.GetRequiredService<IOptions<MedplumSettings>>().Value;

    // FhirService's relative paths resolve against this address, so BaseUrl needs a trailing slash
    // to keep its last path segment.
    client.BaseAddress = new Uri(settings.BaseUrl);
    client.DefaultRequestHeaders.Authorization =
        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.AccessToken);
});

builder.Services.AddScoped<CDSService>();

builder.Services.AddCors(options =>
{
    options.AddPolicy("AllowReactApp", policy =>
    {
        policy.WithOrigins(
                "http://localhost:3000",
                "http://localhost:5173")
            .AllowAnyHeader()
            .AllowAnyMethod();
    });
});
var app = builder.Build();

if (app.Environment.IsDevelopment())
{
    app.MapOpenApi();
}

app.UseCors("AllowReactApp");

app.UseHttpsRedirection();

app.UseAuthorization();

app.MapControllers();

app.Run();
