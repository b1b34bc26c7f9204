/*
 * Drives the SMART on FHIR sign-in and serves one patient's dashboard. Launch or login gets an
 * authorize URL from the launch service. The authorization server then returns to the callback,
 * which turns code and state into a session id and hands that id to the frontend in the query
 * string. The dashboard endpoint takes the id back and checks the session and its token expiry. It
 * then gathers FHIR resources for the patient, maps them to DTOs, appends alerts from the local
 * rule engine and attaches a computed risk score.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using SmartFhirApp.Api.Models;
using SmartFhirApp.Api.Services;

namespace SmartFhirApp.Api.Controllers;

/// <summary>
/// SMART on FHIR endpoints: launch, callback, and the dashboard.
/// </summary>
[ApiController]
[Route("api/smart")]
public class SmartController(
    ISmartLaunchService launchService,
    IFhirService fhirService,
    IRiskAssessmentService riskService,
    ICDSRuleEngine cdsEngine,
    IOptions<SmartOptions> options,
    ILogger<SmartController> logger) : ControllerBase
{
    /// <summary>
    /// Read once when the controller is built; it supplies the two frontend URLs that the callback
    /// redirects to.
    /// </summary>
    private readonly SmartOptions _options = options.Value;

    /// <summary>Initiate the SMART authorization (EHR launch with iss+launch, or standalone launch).</summary>
    [HttpGet("launch")]
    public async Task<IActionResult> Launch([FromQuery] string? iss, [FromQuery] string? launch)
    {
        try
        {
            // Both query values are passed on as received: an EHR launch supplies both, while
            // nulls request the standalone flow, as Login relies on.
            var authorizeUrl = await launchService.BuildAuthorizeRedirectAsync(iss, launch);
            // The URL is returned as JSON rather than followed, so the caller must navigate to it.
            return Ok(new { authorizeUrl });
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to build authorize redirect");
            return StatusCode(StatusCodes.Status500InternalServerError,
                new { error = "Failed to initiate SMART launch.", detail = ex.Message });
        }
    }

    /// <summary>Start a standalone SMART sign-in by redirecting the browser to the authorize URL.</summary>
    [HttpGet("login")]
    public async Task<IActionResult> Login()
    {
        try
        {
            var authorizeUrl = await launchService.BuildAuthorizeRedirectAsync(iss: null, launch: null);
            return Redirect(authorizeUrl);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to build standalone authorize redirect");
            return Problem(title: "Failed to initiate standalone SMART login.", detail: ex.Message);
        }
    }

    /// <summary>OAuth2 redirect target; exchanges the authorization code for access tokens and redirects the browser to the frontend app with the session id.</summary>
    [HttpGet("callback")]
    public async Task<IActionResult> Callback([FromQuery] string? code, [FromQuery] string? state, [FromQuery] string? error)
    {
        // An error from the authorization server short-circuits before any code exchange and sends
        // the browser to the launch page rather than the app.
        if (!string.IsNullOrEmpty(error))
            return Redirect($"{_options.FrontendLaunchUrl}?error={Uri.EscapeDataString(error)}");

        try
        {
            var sessionId = await launchService.HandleCallbackAsync(code, state);
            return Redirect($"{_options.FrontendAppUrl}?session={sessionId}");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "SMART callback failed");
            // Any failure in the exchange also lands on the launch page, with the exception
            // message escaped into the error parameter.
            return Redirect($"{_options.FrontendLaunchUrl}?error={Uri.EscapeDataString(ex.Message)}");
        }
    }

    /// <summary>Return a curated dashboard payload for the patient bound to the supplied session.</summary>
    [HttpGet("dashboard")]
    public async Task<IActionResult> Dashboard([FromQuery] string? session)
    {
        var smartSession = launchService.GetSession(session);
        if (smartSession is null)
            return Unauthorized(new { error = "Session not found or expired. Please relaunch the app from Medplum." });

        // An expired token is rejected here and never used for FHIR calls, so the user must
        // relaunch to get a new session.
        if (smartSession.ExpiresAt < DateTimeOffset.UtcNow)
            return Unauthorized(new { error = "Access token expired. Please relaunch the app from Medplum." });

        var bundle = await fhirService.FetchPatientEverythingAsync(smartSession);
        var patientEntries = FhirBundleMapper.EntriesOfType(bundle, "Patient").ToList();
        // The bundle counts as usable only when it holds a Patient entry; a bundle without one is
        // ignored for every resource type below.
        var hasUsableBundle = patientEntries.Count > 0;

        var patientResource = patientEntries.FirstOrDefault();
        if (patientResource is null)
        {
            // Falls back to a Patient search by the session's patient id; patientResource can
            // still be null afterwards and is passed to MapPatient as it is.
            var patientBundle = await fhirService.FetchResourceTypeAsync(smartSession, "Patient", smartSession.PatientId);
            patientResource = FhirBundleMapper.EntriesOfType(patientBundle, "Patient").FirstOrDefault();
        }

        // With no usable bundle, each call makes its own search, so the seven types below mean
        // at least seven sequential requests.
        async Task<List<System.Text.Json.Nodes.JsonObject>> EntriesForType(string type)
        {
            if (hasUsableBundle)
                return FhirBundleMapper.EntriesOfType(bundle, type).ToList();

            var searchBundle = await fhirService.FetchResourceTypeAsync(smartSession, type, smartSession.PatientId);
            return FhirBundleMapper.EntriesOfType(searchBundle, type).ToList();
        }

        var conditions = await EntriesForType("Condition");
        var meds = await EntriesForType("MedicationRequest");
        var obs = await EntriesForType("Observation");
        var carePlans = await EntriesForType("CarePlan");
        var riskAssessments = await EntriesForType("RiskAssessment");
        var detectedIssues = await EntriesForType("DetectedIssue");
        var allergies = await EntriesForType("AllergyIntolerance");

        var dashboard = new PatientDashboardDto
        {
            Patient = FhirBundleMapper.MapPatient(patientResource),
            Conditions = conditions.Select(FhirBundleMapper.MapCondition).ToList(),
            MedicationRequests = meds.Select(FhirBundleMapper.MapMedicationRequest).ToList(),
            Observations = obs.Select(FhirBundleMapper.MapObservation).ToList(),
            CarePlans = carePlans.Select(FhirBundleMapper.MapCarePlan).ToList(),
            RiskAssessments = riskAssessments.Select(FhirBundleMapper.MapRiskAssessment).ToList(),
            CdsAlerts = detectedIssues.Select(FhirBundleMapper.MapDetectedIssue).ToList(),
            Allergies = allergies.Select(FhirBundleMapper.MapAllergy).ToList()
        };

        // Keeps the dashboard keyed to the session's patient when the mapped Patient has no id.
        if (string.IsNullOrEmpty(dashboard.Patient.Id))
            dashboard.Patient.Id = smartSession.PatientId;

        // Run the local rule engine and attach results as supplemental CDS alerts and recommendations.
        var cdsResult = cdsEngine.Evaluate(dashboard.Conditions, dashboard.Observations, dashboard.MedicationRequests);
        // Any level other than "High" or "Medium", including an unexpected value, maps to "low".
        var cdsSeverity = cdsResult.RiskLevel switch
        {
            "High"   => "high",
            "Medium" => "moderate",
            _        => "low"
        };
        foreach (var recommendation in cdsResult.Recommendations)
        {
            // Ids continue from the current alert count: with two DetectedIssue alerts, the local
            // alerts become "local-rule-3", then "local-rule-4". All local alerts share the one
            // severity derived above.
            dashboard.CdsAlerts.Add(new CdsAlertDto
            {
                Id = $"local-rule-{dashboard.CdsAlerts.Count + 1}",
                Detail = recommendation,
                Severity = cdsSeverity,
                Status = "local-rule"
            });
        }

        // Runs last, so the risk service sees the patient id fallback and the local rule alerts
        // already added.
        dashboard.ComputedRisk = riskService.Compute(dashboard);

        return Ok(dashboard);
    }
}
