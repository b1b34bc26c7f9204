using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Services
{
    /// <summary>
    /// The record server as the controllers reach it statically: posts go through the request's
    /// MedplumFhirService.
    /// </summary>
    public static class MedplumFhirClient
    {
        /// <summary>
        /// Creates the resource with the given bearer token first (a new one from the auth service
        /// if the server refuses it) and returns the id the server assigned, or null.
        /// </summary>
        public static Task<string?> PostResourceAsync(string resourceType, object fhirResource, string? accessToken) =>
            ((MedplumFhirService)RequestServices.Get<IMedplumFhirService>())
                .CreateResourceInMedplumInternalAsync(resourceType, fhirResource, accessToken);

        /// <summary>
        /// The FHIR Patient the record server is sent. Gender.ToLower throws if Gender is null;
        /// FHIR expects the lowercase codes male, female, other or unknown.
        /// </summary>
        public static object ToFhirPatient(this Patient patient)
        {
            return new
            {
                resourceType = "Patient",
                name = new[]
                {
                    new
                    {
                        family = patient.FamilyName,
                        given = new[] { patient.GivenName }
                    }
                },
                gender = patient.Gender.ToLower(),
                birthDate = patient.BirthDate.ToString("yyyy-MM-dd"),
                active = patient.IsActive
            };
        }
    }
}
