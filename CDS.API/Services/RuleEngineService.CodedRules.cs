/*
 * Checks allergies, medications, observations and age against four fixed rules and returns one
 * alert per rule that fires, in rule order, so never more than four. Allergy and medication names
 * must match in full, ignoring case; observation names must match exactly, and only the first
 * match in each list is read.
 */
using System.Globalization;
using CDS.API.Models;

namespace CDS.API.Services;

public class RuleEngineService
{
    public List<AlertModel> EvaluateRules(
        List<AllergyModel> allergies,
        List<MedicationModel> medications,
        List<ObservationModel> observations,
        int age)
    {
        var alerts = new List<AlertModel>();

        // Penicillin + Amoxicillin

        var allergy =
            allergies.FirstOrDefault(
                x =>
                string.Equals(x.AllergyName,
                "Penicillin", StringComparison.OrdinalIgnoreCase));

        var med =
            medications.FirstOrDefault(
                x =>
                string.Equals(x.MedicationName,
                "Amoxicillin", StringComparison.OrdinalIgnoreCase));

        // Both must be present: "penicillin" with "AMOXICILLIN" fires, but "Amoxicillin 500 mg"
        // does not match.
        if (allergy != null && med != null)
        {
            alerts.Add(
                new AlertModel
                {
                    Title =
                        "Penicillin Allergy Conflict",

                    Severity =
                        "High Risk"
                });
        }

        // BP Rule

        var bp =
            observations.FirstOrDefault(
                x =>
                x.ObservationName ==
                "Blood Pressure");

        if (bp != null)
        {
            var parts =
                bp.Value.Split('/');

            // "150/90" gives 150, above 140, so the alert is added; exactly 140 adds none.
            // int.Parse throws if the text before the slash isn't a whole number.
            var systolic =
                int.Parse(parts[0]);

            if (systolic > 140)
            {
                alerts.Add(
                    new AlertModel
                    {
                        Title =
                            "Hypertension Risk",

                        Severity =
                            "Moderate"
                    });
            }
        }

        // HbA1c Rule

        var hba1c =
            observations.FirstOrDefault(
                x =>
                x.ObservationName ==
                "HbA1c");

        var alcohol =
            medications.FirstOrDefault(
                x =>
                string.Equals(x.MedicationName,
                "Alcohol Consumption", StringComparison.OrdinalIgnoreCase));

        // The HbA1c value is read only when a medication named "Alcohol Consumption" is listed
        // too; without it the metabolic alert can't fire at any level.
        if (
            hba1c != null &&
            alcohol != null)
        {
            // Invariant culture so "7.5" parses with a dot; 7.0 itself is not above 7.
            var sugarLevel =
                decimal.Parse(
                    hba1c.Value, CultureInfo.InvariantCulture);

            if (sugarLevel > 7)
            {
                alerts.Add(
                    new AlertModel
                    {
                        Title =
                            "Metabolic Risk",

                        Severity =
                            "Moderate"
                    });
            }
        }

        // Age Rule

        if (age > 60)
        {
            // Ages above 60 add this alert; 60 itself does not.
            alerts.Add(
                new AlertModel
                {
                    Title =
                        "Geriatric Monitoring Required",

                    Severity =
                        "Routine Alert"
                });
        }

        return alerts;
    }
}
