/*
 * Pairs one recommendation text with a status label.
 */
namespace CDS.API.Models;

public class GuidanceResponseModel
{
    public string Recommendation { get; set; }

    public string Status { get; set; }
}
