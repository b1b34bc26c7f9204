/*
 * Declares the contract for working with a Medplum FHIR server. It covers reading a patient chart
 * and a patient summary list, and creating, updating, deleting and bulk-pulling patients,
 * practitioners, conditions, observations and organizations. Create methods return a string.
 * Update methods return no value. Delete methods take a medplumId string rather than a model.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Services.Interfaces
{
    public interface IMedplumFhirService
    {
        Task<PatientChartDto> GetPatientChartAsync(string patientId);
        Task<List<PatientSummaryDto>> GetPatientListAsync();
        Task<string> CreatePatientInMedplumAsync(Patient patient);
        Task UpdatePatientInMedplumAsync(Patient patient);
        Task DeletePatientInMedplumAsync(string medplumId);
        Task<List<Patient>> PullAllPatientsFromMedplumAsync();
        /// <summary>
        /// Returns raw JsonElement items instead of models, for any resource type named by a
        /// string; patientId is optional and defaults to null.
        /// </summary>
        Task<List<JsonElement>> GetMedplumResourcesAsync(string resourceType, string? patientId = null);
        Task<string> CreatePractitionerInMedplumAsync(Practitioner practitioner);
        Task UpdatePractitionerInMedplumAsync(Practitioner practitioner);
        Task DeletePractitionerInMedplumAsync(string medplumId);
        Task<List<Practitioner>> PullAllPractitionersFromMedplumAsync();
        Task<List<Condition>> PullAllConditionsFromMedplumAsync();
        Task<string> CreateConditionInMedplumAsync(Condition condition);
        Task UpdateConditionInMedplumAsync(Condition condition);
        Task DeleteConditionInMedplumAsync(string medplumId);
        Task<List<Observation>> PullAllObservationsFromMedplumAsync();
        Task<string> CreateObservationInMedplumAsync(Observation observation);
        Task UpdateObservationInMedplumAsync(Observation observation);
        Task DeleteObservationInMedplumAsync(string medplumId);
        Task<List<Organization>> PullAllOrganizationsFromMedplumAsync();
        Task<string> CreateOrganizationInMedplumAsync(Organization organization);
        Task UpdateOrganizationInMedplumAsync(Organization organization);
        Task DeleteOrganizationInMedplumAsync(string medplumId);
        /// <summary>
        /// Unlike the other create methods, this one returns a nullable string, and practitioner
        /// roles have no update, delete or pull counterpart here.
        /// </summary>
        Task<string?> CreatePractitionerRoleInMedplumAsync(PractitionerRole practitionerRole);
    }
}
