/*
 * An issue derived from one alert, with a generated description sentence.
 */
namespace CDS.API.Models;

public class DetectedIssueModel
{
    public string Issue { get; set; }

    public string Severity { get; set; }

    public string Description { get; set; }
}
