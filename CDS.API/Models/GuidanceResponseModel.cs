/*
 * Pairs one recommendation text with its status, both starting empty.
 */
namespace CDS.API.Models
{
    public class GuidanceResponseModel
    {
        public string Recommendation { get; set; } = string.Empty;

        public string Status { get; set; } = string.Empty;
    }
}
