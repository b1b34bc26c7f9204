/*
 * Collects everything one patient dashboard shows: demographics, the current encounter, clinical
 * lists, computed risk, alerts and generated orders and plans. Every list starts empty, never
 * null, so callers can add to or enumerate it without a null check.
 */
using CDS.API.Models;

namespace CDS.API.DTOs
{
    public class DashboardResponse
    {
        public string Patient { get; set; } = string.Empty;

        public string Gender { get; set; } = string.Empty;

        public int Age { get; set; }

        /// <summary>
        /// Nullable, so it stays null when no encounter is assigned.
        /// </summary>
        public EncounterModel? Encounter { get; set; }

        public List<ConditionModel> Conditions { get; set; }
            = new();

        public List<AllergyModel> Allergies { get; set; }
            = new();

        public List<MedicationModel> Medications { get; set; }
            = new();

        public List<string> Recommendations { get; set; }
            = new();

        public List<string> CarePlan { get; set; }
            = new();

        public List<string> ServiceRequests { get; set; }
            = new();

        public string RiskLevel { get; set; } = string.Empty;

        public int RiskScore { get; set; }

        public List<AlertModel> Alerts { get; set; }
            = new();
        public List<ObservationModel> Observations { get; set; }
            = new();
    }
}
