/*
 * Configures and starts the web host. It binds the "Smart" configuration section to SmartOptions
 * and registers the launch, FHIR, risk and rule-engine services. It then builds a pipeline that
 * serves the static frontend, applies the CORS policy and routes requests to controllers.
 */
using SmartFhirApp.Api.Models;
using SmartFhirApp.Api.Services;

var builder = WebApplication.CreateBuilder(args);

// --------------------------------------------------------------------------
// Services
// --------------------------------------------------------------------------
builder.Services.Configure<SmartOptions>(builder.Configuration.GetSection("Smart"));
builder.Services.AddMemoryCache();
builder.Services.AddHttpClient();
// The launch service is a single instance for the app's lifetime, while the FHIR, risk and rule
// services are created anew for each request.
builder.Services.AddSingleton<ISmartLaunchService, SmartLaunchService>();
builder.Services.AddScoped<IFhirService, FhirService>();
builder.Services.AddScoped<IRiskAssessmentService, RiskAssessmentService>();
builder.Services.AddScoped<ICDSRuleEngine, CDSRuleEngine>();

builder.Services.AddControllers();
builder.Services.AddEndpointsApiExplorer();
builder.Services.AddSwaggerGen();

// CORS — restrict to the configured trusted frontend origin(s). Never wildcard.
var allowedOrigins = builder.Configuration.GetSection("Cors:AllowedOrigins").Get<string[]>() ?? Array.Empty<string>();
// If Cors:AllowedOrigins is missing, the policy lists no origins at all.
builder.Services.AddCors(options =>
{
    options.AddPolicy("SmartAppFrontend", policy =>
        policy.WithOrigins(allowedOrigins)
              .AllowAnyHeader()
              .AllowAnyMethod());
});

var app = builder.Build();

// Swagger documents and its UI are exposed only in the Development environment.
if (app.Environment.IsDevelopment())
{
    app.UseSwagger();
    app.UseSwaggerUI();
}

// Serve the static SMART frontend from wwwroot, with launch.html as the only
// default document.
var defaultFilesOptions = new DefaultFilesOptions();
defaultFilesOptions.DefaultFileNames.Clear();
defaultFilesOptions.DefaultFileNames.Add("launch.html");
// UseDefaultFiles only rewrites a folder request to the default file's path, so it must run before
// UseStaticFiles, which actually sends the file.
app.UseDefaultFiles(defaultFilesOptions);
app.UseStaticFiles();

app.UseHttpsRedirection();
app.UseCors("SmartAppFrontend");
app.UseAuthorization();
app.MapControllers();

app.Run();
