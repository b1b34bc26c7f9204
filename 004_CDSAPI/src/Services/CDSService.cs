using CDS.API.DTOs;
using CDS.API.Models;

namespace CDS.API.Services;

public class CDSService
{
    public async Task<DashboardResponse> GetDashboard(
        string patientId)
    {
        var fhirService = new FhirService();
        var ruleEngine = new RuleEngineService();
        var recommendationService = new RecommendationService();
        var careplanService = new CarePlanService();
        var serviceRequestService = new ServiceRequestService();
        var riskService = new RiskAssessmentService();
        // Local patient
        var patient = new PatientDto
        {
            Id = "101",
            Name = "John Doe",
            Age = 65,
            Gender = "Male"
        };

        // Conditions
        var conditions = new List<ConditionModel>
        {
            new ConditionModel
            {
                Id = "hypertension",
                ConditionName = "Hypertension",
                ClinicalStatus = "Active",
                VerificationStatus = "Confirmed",
                RecordedDate = DateTime.Now
            }
        };

        // Allergies
        var allergies = new List<AllergyModel>
        {
            new AllergyModel
            {
                Id = "penicillin",

                AllergyName = "Penicillin",

                Criticality = "High",

                ClinicalStatus = "Active"
            }
        };

        // Medications
        var medications = new List<MedicationModel>
{
    new MedicationModel
    {
        Id = "1",

        MedicationName =
            "Ibuprofen",

        Status =
            "Active",

        Dosage =
            "400mg"
    },

    new MedicationModel
    {
        Id = "2",

        MedicationName =
            "Alcohol Consumption",

        Status =
            "Active",

        Dosage =
            "Regular"
    }
};

        // Observations
        var observations = new List<ObservationModel>
{
    new ObservationModel
    {
        Id = "BP-1",

        ObservationName =
            "Blood Pressure",

        Value =
            "165/100",

        Unit =
            "mmHg",

        EffectiveDate =
            DateTime.UtcNow
    },

    new ObservationModel
    {
        Id = "HBA1C-1",

        ObservationName =
            "HbA1c",

        Value = "7.2",
        Unit = "%",

        EffectiveDate =
            DateTime.UtcNow
    }
};

        // Encounter
        var encounter =
    new EncounterModel
    {
        Id = "ENC1",

        EncounterType =
            "Outpatient Visit",

        Status =
            "Finished",

        Location =
            "Care Clinic",

        EncounterDate =
            DateTime.UtcNow
    };

        // Rule engine
        var alerts =
    ruleEngine.EvaluateRules(
        allergies,
        medications,
        observations
    );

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
        var response = new DashboardResponse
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

        return response;
    }
}
