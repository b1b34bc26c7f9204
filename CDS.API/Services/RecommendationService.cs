/*
 * Returns the same three recommendations on every call, in a new list each time, without looking
 * at any patient data.
 */
namespace CDS.API.Services;

public class RecommendationService
{
    public List<string> GetRecommendations()
    {
        var recommendations = new List<string>();

        recommendations.Add(
            "Start antihypertensive therapy."
        );

        recommendations.Add(
            "Encourage regular physical exercise."
        );

        recommendations.Add(
            "Reduce daily salt intake."
        );

        return recommendations;
    }
}
