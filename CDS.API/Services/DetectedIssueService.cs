/*
 * Turns each alert into one detected issue, in the same order, copying title and severity and
 * adding a description like "Hypertension Risk requires clinical attention."; no alerts gives an
 * empty list.
 */
using CDS.API.Models;

namespace CDS.API.Services;

public class DetectedIssueService
{
    public List<DetectedIssueModel>
        GenerateIssues(
            List<AlertModel> alerts)
    {
        var issues =
            new List<DetectedIssueModel>();

        foreach (var alert in alerts)
        {
            issues.Add(
                new DetectedIssueModel
                {
                    Issue =
                        alert.Title,

                    Severity =
                        alert.Severity,

                    Description =
                        $"{alert.Title} requires clinical attention."
                });
        }

        return issues;
    }
}
