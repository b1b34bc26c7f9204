/*
 * Carries everything the dashboard endpoint returns for one patient: demographics, the lists read
 * from FHIR, the fixed plan lists, the rule alerts and the risk score with its level.
 */
using CDS.API.Models;

namespace CDS.API.DTOs;

public class DashboardResponse
{
    public string Patient { get; set; }

    public int Age { get; set; }

    public string Gender { get; set; }

    public List<ConditionModel> Conditions { get; set; }

    public List<AllergyModel> Allergies { get; set; }

    public List<MedicationModel> Medications { get; set; }

    public List<string> Recommendations { get; set; }

    public List<string> CarePlan { get; set; }

    public List<string> ServiceRequests { get; set; }

    public int RiskScore { get; set; }

    public string RiskLevel { get; set; }
    public List<AlertModel> Alerts { get; set; }
    public List<ObservationModel> Observations { get; set; }
    /// <summary>
    /// Null when the patient has no encounter.
    /// </summary>
    public EncounterModel Encounter { get; set; }
}
