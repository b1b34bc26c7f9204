using TalriTor.API.Models;

namespace TalriTor.API.Services
{
    public partial class MedplumFhirService
    {
        public async Task<string?> CreatePractitionerRoleInMedplumAsync(PractitionerRole practitionerRole)
        {
            var fhirPractitionerRole = new
            {
                resourceType = "PractitionerRole",
                identifier = !string.IsNullOrEmpty(practitionerRole.IdentifierValue) ? new[]
                {
                    new { system = practitionerRole.IdentifierSystem, value = practitionerRole.IdentifierValue }
                } : null,
                period = new { start = practitionerRole.PeriodStart, end = practitionerRole.PeriodEnd },
                practitioner = new { reference = $"Practitioner/{practitionerRole.PractitionerId}" },
                organization = new { reference = $"Organization/{practitionerRole.OrganizationId}" },
                code = new[]
                {
                    new { coding = new[] { new { system = practitionerRole.RoleSystem, code = practitionerRole.RoleCode, display = practitionerRole.RoleDisplay } } }
                },
                specialty = !string.IsNullOrEmpty(practitionerRole.SpecialtyCode) ? new[]
                {
                    new { coding = new[] { new { code = practitionerRole.SpecialtyCode, display = practitionerRole.SpecialtyDisplay } } }
                } : null,
                location = new[] { new { reference = $"Location/{practitionerRole.LocationId}" } },
                telecom = new[]
                {
                    new { system = practitionerRole.TelecomSystem, use = practitionerRole.TelecomUse, value = practitionerRole.TelecomValue }
                }
            };

            return await CreateResourceInMedplumInternalAsync("PractitionerRole", fhirPractitionerRole);
        }
    }
}
