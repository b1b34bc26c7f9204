/*
 * Wraps each recommendation, in order, in a guidance response whose status is always "Success", so
 * output and input have the same count; an empty input gives an empty list.
 */
using CDS.API.Models;

namespace CDS.API.Services;

public class GuidanceResponseService
{
    public List<GuidanceResponseModel>
        GenerateGuidance(
            List<string> recommendations)
    {
        var guidanceResponses =
            new List<GuidanceResponseModel>();

        foreach (var recommendation in recommendations)
        {
            guidanceResponses.Add(
                new GuidanceResponseModel
                {
                    Recommendation =
                        recommendation,

                    Status =
                        "Success"
                });
        }

        return guidanceResponses;
    }
}
