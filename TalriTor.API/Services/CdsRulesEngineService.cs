/*
 * Evaluates decision-support rules for one patient and stores any alerts that are new. It loads
 * the patient with conditions, the patient's medications and the rule ids of the alerts that are
 * still unactioned. It then runs one built-in diabetes/statin check and each enabled CdsRule from
 * the database, dispatched on RuleType with parameters read from JSON. A rule id that already has
 * an open alert, or that was already raised in this run, is skipped, so repeated calls do not
 * duplicate alerts. The result lists every unactioned alert for the patient, newest first, whether
 * it is new or older.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Data;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;


namespace TalriTor.API.Services
{
    public class CdsRulesEngineService : ICdsRulesEngineService
    {
        private readonly ApplicationDbContext _db;

        public CdsRulesEngineService(ApplicationDbContext db)
        {
            _db = db;
        }

        public async Task<CdsEvaluationResultDto> EvaluateAsync(string patientId)
        {
            // Conditions are included because both the built-in check and ConditionMedicationGap
            // read them; an unknown patient id throws instead of yielding an empty result.
            var patient = await _db.Patient.Include(p => p.Conditions)
                .FirstOrDefaultAsync(p => p.Id == patientId)
                ?? throw new KeyNotFoundException($"Patient '{patientId}' was not found.");

            var medications = await _db.MedicationRequest
                .Where(m => m.PatientId == patientId)
                .ToListAsync();

            // Only unactioned alerts block a rule, so once an alert is actioned the same rule can
            // produce a fresh one.
            var existingRuleIds = await _db.CdsAlert
                .Where(a => a.PatientId == patientId && !a.Actioned)
                .Select(a => a.RuleId)
                .ToListAsync();

            var newAlerts = new List<CdsAlert>();

            // Deduplicates by RuleId against stored open alerts and alerts queued in this run; for
            // example, an enabled database rule whose RuleId is DM-STATIN-GUIDELINE is skipped
            // when the built-in check below has already fired.
            void AddAlertIfNew(CdsAlert alert)
            {
                if (!existingRuleIds.Contains(alert.RuleId) && newAlerts.All(a => a.RuleId != alert.RuleId))
                    newAlerts.Add(alert);
            }

            // Inline sample rule evaluation.
            var hasDiabetes = patient.Conditions.Any(c => c.ConditionCode == "E11.9" && c.ClinicalStatusCode == "active");
            // Only active medications count, and the display text is checked before the code, so a
            // display such as "Atorvastatin 20 mg" matches case-insensitively.
            var hasStatin = medications.Any(m =>
                m.Status == "active" &&
                (m.MedicationDisplay ?? m.MedicationCode).Contains("statin", StringComparison.OrdinalIgnoreCase));

            // Fires when an active E11.9 condition exists and no active statin-like medication was
            // found.
            if (hasDiabetes && !hasStatin)
            {
                AddAlertIfNew(new CdsAlert
                {
                    PatientId = patientId,
                    RuleId = "DM-STATIN-GUIDELINE",
                    Severity = "warning",
                    Summary = "Patient has active Type 2 diabetes with no statin therapy on file.",
                    Recommendation = "Consider initiating statin therapy per ADA cardiovascular risk-reduction guidelines."
                });
            }

            // Allergies and observations are loaded once and shared by every rule in the loop.
            var rules = await _db.CdsRule.Where(r => r.Enabled).ToListAsync();
            var allergies = await _db.AllergyIntolerance.Where(a => a.PatientId == patientId).ToListAsync();
            var observations = await _db.Observation.Where(o => o.PatientId == patientId).ToListAsync();
            foreach (var rule in rules)
            {
                // With the Web options, property names are matched case-insensitively in
                // camelCase, and properties missing from the JSON keep their defaults, so an
                // AllergyDrugConflict rule with no conflictPairs is never met.
                var parameters = JsonSerializer.Deserialize<RuleParameters>(rule.ParametersJson, JsonSerializerOptions.Web)!;
                // An unrecognised RuleType yields false, so such a rule raises nothing; for
                // ConditionMedicationGap a code written "a|b" is compared as "b".
                var met = rule.RuleType switch
                {
                    // Each pair is [allergy substance, drug]: met when an allergy names the one and a
                    // medication the other, both as case-insensitive substrings.
                    "AllergyDrugConflict" => parameters.ConflictPairs.Any(pair =>
                        allergies.Any(a => Mentions(a.Substance, pair[0])) &&
                        medications.Any(m => Mentions(m.MedicationDisplay, pair[1]) || Mentions(m.MedicationName, pair[1]) || Mentions(m.MedicationCode, pair[1]))),
                    // Abnormal lab values: an observation interpreted as high, low, critically high
                    // or low, or abnormal.
                    "ObservationThreshold" => observations.Any(o => AbnormalInterpretations.Contains(o.InterpretationCode ?? "")),
                    // An active condition with conditionCode lacks an observation of one of the
                    // requiredObservationCodes, written "system|code" or "code".
                    "ConditionMedicationGap" => parameters.ConditionCode != null &&
                        patient.Conditions.Any(c => c.ClinicalStatusCode == "active" && (c.ConditionCode == parameters.ConditionCode || c.Code == parameters.ConditionCode)) &&
                        parameters.RequiredObservationCodes.Select(code => code.Split('|').Last())
                            .Any(code => !observations.Any(o => o.ObservationCode == code || o.Code == code)),
                    _ => false
                };

                if (met)
                {
                    // Alerts from stored rules copy that rule's severity, recommendation and
                    // description (as the summary).
                    AddAlertIfNew(new CdsAlert
                    {
                        PatientId = patientId,
                        RuleId = rule.RuleId,
                        Severity = rule.Severity,
                        Summary = rule.Description,
                        Recommendation = rule.Recommendation
                    });
                }
            }

            // SaveChangesAsync is skipped when no rule produced a new alert.
            if (newAlerts.Any())
            {
                _db.CdsAlert.AddRange(newAlerts);
                await _db.SaveChangesAsync();
            }

            // This query runs after the save, so the result holds both older open alerts and those
            // just added.
            var alerts = await _db.CdsAlert
                .Where(a => a.PatientId == patientId && !a.Actioned)
                .OrderByDescending(a => a.GeneratedDate)
                .ToListAsync();

            return new CdsEvaluationResultDto
            {
                PatientId = patientId,
                HasAlerts = alerts.Any(),
                Alerts = alerts.Select(a => new CdsAlertDto
                {
                    Id = a.Id,
                    RuleId = a.RuleId,
                    Severity = a.Severity,
                    Summary = a.Summary,
                    Recommendation = a.Recommendation
                }).ToList()
            };
        }

        /// <summary>
        /// Interpretation codes are compared case-insensitively; a null interpretation is looked up
        /// as an empty string, which matches none of these.
        /// </summary>
        private static readonly HashSet<string> AbnormalInterpretations = new(StringComparer.OrdinalIgnoreCase) { "H", "L", "HH", "LL", "A", "AA" };

        /// <summary>
        /// A null text never matches; otherwise this is a case-insensitive substring test.
        /// </summary>
        private static bool Mentions(string? text, string term) =>
            text != null && text.Contains(term, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The parameters of every rule type, read from CdsRule.ParametersJson; those a rule does
        /// not give stay empty.
        /// </summary>
        private class RuleParameters
        {
            /// <summary>
            /// Each inner list is read as [allergy substance, drug] by the AllergyDrugConflict
            /// rule.
            /// </summary>
            public List<List<string>> ConflictPairs { get; set; } = new();
            public string? ConditionCode { get; set; }
            public List<string> RequiredObservationCodes { get; set; } = new();
        }
    }
}
