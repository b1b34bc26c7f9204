/*
 * Launch request naming a patient and an issuer base address, which defaults to a fixed FHIR R4
 * server. The response returns a token and the patient id.
 */
namespace TalriTor.API.DTOs
{
    public partial class LaunchRequestDto
    {
        public string PatientId { get; set; } = string.Empty;

        public string Iss { get; set; } = "https://api.medplum.com/fhir/R4";
    }

    public class LaunchResponseDto
    {
        public string LaunchToken { get; set; } = string.Empty;
        public string PatientId { get; set; } = string.Empty;
    }
}
