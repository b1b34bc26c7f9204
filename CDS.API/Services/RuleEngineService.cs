/*
 * Turns a patient's allergies, medications and observations into alerts by checking them against
 * rules read from a JSON file. The file is read and parsed again on every call, and a missing file
 * or a null parse result gives an empty list. Each rule is tested against up to three independent
 * conditions, and every condition that holds adds its own alert with the rule's name and severity,
 * so one rule can yield several alerts.
 */
using CDS.API.Models;
using System.Globalization;
using System.Text.Json;

namespace CDS.API.Services
{
    public class RuleEngineService
    {
        // Evaluate dynamic rules loaded from ClinicalRules.json
        public List<AlertModel> EvaluateRules(
            List<AllergyModel> allergies,
            List<MedicationModel> medications,
            List<ObservationModel> observations)
        {
            var alerts = new List<AlertModel>();

            // Path to ClinicalRules.json
            var filePath = Path.Combine(
                Directory.GetCurrentDirectory(),
                "RuleEngine",
                "ClinicalRules.json");

            if (!File.Exists(filePath))
                return alerts;

            var json = File.ReadAllText(filePath);

            var rules = JsonSerializer.Deserialize<List<RuleModel>>(json);

            if (rules == null)
                return alerts;

            foreach (var rule in rules)
            {
                // =========================
                // DRUG–ALLERGY RULES
                // =========================

                if (!string.IsNullOrEmpty(rule.Allergy) &&
                    !string.IsNullOrEmpty(rule.Medication))
                {
                    // Names must match exactly apart from case, and an alert is added only when
                    // the patient has both the allergy and the medication.
                    bool hasAllergy = allergies.Any(a =>
                        string.Equals(a.AllergyName, rule.Allergy, StringComparison.OrdinalIgnoreCase));

                    bool hasMedication = medications.Any(m =>
                        string.Equals(m.MedicationName, rule.Medication, StringComparison.OrdinalIgnoreCase));

                    if (hasAllergy && hasMedication)
                    {
                        alerts.Add(new AlertModel
                        {
                            Title = rule.RuleName,
                            Severity = rule.Severity
                        });
                    }
                }

                // =========================
                // SYSTOLIC BP THRESHOLD
                // =========================

                if (rule.SystolicBP.HasValue)
                {
                    // Only the first observation named exactly "Blood Pressure" is used, compared
                    // with case.
                    var bp = observations.FirstOrDefault(o =>
                        o.ObservationName == "Blood Pressure");

                    if (bp != null)
                    {
                        var parts = bp.Value.Split('/');
                        // A value of "150/95" splits into "150" and "95", giving systolic 150,
                        // which meets a rule of 140 because the comparison below is inclusive. A
                        // non-numeric first part makes Convert.ToInt32 throw.
                        var systolic = Convert.ToInt32(parts[0]);

                        if (systolic >= rule.SystolicBP.Value)
                        {
                            alerts.Add(new AlertModel
                            {
                                Title = rule.RuleName,
                                Severity = rule.Severity
                            });
                        }
                    }
                }

                // =========================
                // HBA1C THRESHOLD
                // =========================

                if (rule.HbA1c.HasValue)
                {
                    var hba1c = observations.FirstOrDefault(o =>
                        o.ObservationName == "HbA1c");

                    if (hba1c != null)
                    {
                        // Invariant culture means "7.2" always reads as seven point two whatever
                        // the server locale, so 7.2 against a threshold of 6.5 adds an alert.
                        var value = Convert.ToDecimal(hba1c.Value, CultureInfo.InvariantCulture);

                        if (value >= rule.HbA1c.Value)
                        {
                            alerts.Add(new AlertModel
                            {
                                Title = rule.RuleName,
                                Severity = rule.Severity
                            });
                        }
                    }
                }
            }

            // Alerts follow rule order and, within one rule, the allergy, blood pressure and HbA1c
            // checks in that order.
            return alerts;
        }
    }
}
