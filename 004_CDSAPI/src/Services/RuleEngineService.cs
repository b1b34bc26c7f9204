using CDS.API.Models;

namespace CDS.API.Services;

public class RuleEngineService
{
    public List<AlertModel> EvaluateRules(
        List<AllergyModel> allergies,
        List<MedicationModel> medications,
        List<ObservationModel> observations)
    {
        var alerts = new List<AlertModel>();

        // Penicillin + Amoxicillin

        var allergy =
            allergies.FirstOrDefault(
                x =>
                x.AllergyName ==
                "Penicillin");

        var med =
            medications.FirstOrDefault(
                x =>
                x.MedicationName ==
                "Amoxicillin");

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
                x.MedicationName ==
                "Alcohol Consumption");

        if (
            hba1c != null &&
            alcohol != null)
        {
            var sugarLevel =
                decimal.Parse(
                    hba1c.Value);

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

        alerts.Add(
            new AlertModel
            {
                Title =
                    "Geriatric Monitoring Required",

                Severity =
                    "Routine Alert"
            });

        return alerts;
    }
}
