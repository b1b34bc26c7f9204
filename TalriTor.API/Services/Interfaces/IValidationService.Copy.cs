/*
 * Declares a validate-and-normalize method for each of six record types; each takes the record
 * object itself and returns a list of strings rather than one result.
 */
using TalriTor.API.Models;

namespace TalriTor.API.Services.Interfaces;

public interface IValidationService
{
    List<string> ValidateAndNormalizePatient(Patient patient);
    List<string> ValidateAndNormalizeCondition(Condition condition);
    List<string> ValidateAndNormalizeObservation(Observation observation);
    List<string> ValidateAndNormalizeAllergy(AllergyIntolerance allergy);
    List<string> ValidateAndNormalizeMedication(MedicationRequest medication);
    List<string> ValidateAndNormalizeEncounter(Encounter encounter);
}
