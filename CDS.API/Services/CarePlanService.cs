/*
 * Returns the same three care-plan items on every call, in a new list each time, whatever the
 * patient.
 */
namespace CDS.API.Services;

public class CarePlanService
{
    public List<string> GenerateCarePlan()
    {
        var carePlan = new List<string>();

        carePlan.Add(
            "Blood Pressure Monitoring"
        );

        carePlan.Add(
            "Exercise Therapy"
        );

        carePlan.Add(
            "Weight Reduction Plan"
        );

        return carePlan;
    }
}
