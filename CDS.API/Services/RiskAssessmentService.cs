/*
 * Scores risk from age and two observations: 20 points for age over 60, 30 for systolic over 140
 * in the first exact "Blood Pressure" match, 25 for HbA1c over 7 in the first "HbA1c" one.
 */
using System.Globalization;
using CDS.API.Models;

namespace CDS.API.Services;

public class RiskAssessmentService
{
    public int CalculateRisk(
        int age,
        List<ObservationModel> observations)
    {
        int score = 0;

        // Age Risk

        if (age > 60)
        {
            score += 20;
        }

        // Blood Pressure Risk

        var bpObservation =
            observations.FirstOrDefault(
                x =>
                x.ObservationName ==
                "Blood Pressure");

        if (bpObservation != null)
        {
            var parts =
                bpObservation.Value.Split('/');

            // From "150/90" this takes 150; int.Parse throws if that part isn't a whole number,
            // such as "145.0".
            var systolic =
                int.Parse(parts[0]);

            if (systolic > 140)
            {
                score += 30;
            }
        }

        // HbA1c Risk

        var hba1c =
            observations.FirstOrDefault(
                x =>
                x.ObservationName ==
                "HbA1c");

        if (hba1c != null)
        {
            var sugarLevel =
                decimal.Parse(
                    hba1c.Value, CultureInfo.InvariantCulture);

            if (sugarLevel > 7)
            {
                score += 25;
            }
        }

        return score;
    }

    public string GetRiskLevel(
        int score)
    {
        // With CalculateRisk's points, only 75, all three factors, reaches High; any two (45 to
        // 55) give Moderate, and one alone gives Low.
        if (score >= 70)
        {
            return "High";
        }

        if (score >= 40)
        {
            return "Moderate";
        }

        return "Low";
    }
}
