/*
 * Builds one patient's dashboard. GetDashboard awaits six FhirService reads one after another, so
 * their times add up and any failed read ends the call with its exception; it then runs the rule
 * engine and risk scoring on the results, adds the fixed recommendation, care-plan and
 * service-request lists, and copies everything into a DashboardResponse.
 */
using CDS.API.DTOs;
using CDS.API.Models;

namespace CDS.API.Services;

public class CDSService
{
    private readonly FhirService _fhirService;

    /// <summary>
    /// FhirService comes through the constructor, from the typed HttpClient registration in
    /// Program.
    /// </summary>
    public CDSService(FhirService fhirService)
    {
        _fhirService = fhirService;
    }

    public async Task<DashboardResponse> GetDashboard(
        string patientId)
    {
        // These helpers keep no fields, so fresh instances per call behave the same as shared
        // ones.
        var ruleEngine = new RuleEngineService();
        var recommendationService = new RecommendationService();
        var careplanService = new CarePlanService();
        var serviceRequestService = new ServiceRequestService();
        var riskService = new RiskAssessmentService();
        // Patient
        var patient =
            await _fhirService.GetPatientAsync(patientId);

        // Conditions
        var conditions =
            await _fhirService.GetConditionsAsync(patientId);

        // Allergies
        var allergies =
            await _fhirService.GetAllergiesAsync(patientId);

        // Medications
        var medications =
            await _fhirService.GetMedicationsAsync(patientId);

        // Observations
        var observations =
            await _fhirService.GetObservationsAsync(patientId);

        // Encounter
        var encounter =
            await _fhirService.GetEncounterAsync(patientId);

        // Rule engine
        var alerts =
    ruleEngine.EvaluateRules(
        allergies,
        medications,
        observations
    );

        // Each alert becomes one detected issue, in the same order.
        var detectedIssueService = new DetectedIssueService();

        var detectedIssues =
    detectedIssueService
        .GenerateIssues(
            alerts
        );

        // Recommendations
        var recommendations =
            recommendationService
                .GetRecommendations();

        var carePlan =
    careplanService.GenerateCarePlan();

        var serviceRequests =
    serviceRequestService.GenerateServiceRequests();

        var guidanceService = new GuidanceResponseService();

        var guidances =
            guidanceService.GenerateGuidance(
                recommendations
            );

        // Scoring needs the patient's age and the observations, so it follows both reads; the
        // level then derives only from the score.
        var riskScore =
    riskService.CalculateRisk(
        patient.Age,
        observations
    );

        var riskLevel =
    riskService.GetRiskLevel(
        riskScore
    );
        // Dashboard response
        return new DashboardResponse
        {
            Patient = patient.Name,

            Age = patient.Age,

            Gender = patient.Gender,

            Conditions = conditions,

            Allergies = allergies,

            Medications = medications,
            Recommendations =
    recommendations,
            CarePlan = carePlan,

            ServiceRequests =
    serviceRequests,

    RiskScore = riskScore,

    RiskLevel =
        riskLevel,

    Alerts = alerts,

Observations = observations,
Encounter = encounter
        };
    }
}
