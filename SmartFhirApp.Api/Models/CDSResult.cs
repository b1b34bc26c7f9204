/*
 * A numeric score, a risk level text and a list of recommendation strings.
 */
namespace SmartFhirApp.Api.Models;

public class CDSResult
{
    public int Score { get; set; }
    public string RiskLevel { get; set; } = string.Empty;
    public List<string> Recommendations { get; set; } = new();
}
