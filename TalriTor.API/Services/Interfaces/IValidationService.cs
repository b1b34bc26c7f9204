/*
 * Contract for validating and normalizing six clinical model types. Each method takes one model
 * and returns a list of strings, not a new model.
 */
using TalriTor.API.Models;
using System.Collections.Generic;

namespace TalriTor.API.Services.Interfaces
{
    public interface IValidationService
    {
        List<string> ValidateAndNormalizePatient(Patient patient);
        List<string> ValidateAndNormalizeCondition(Condition condition);
        List<string> ValidateAndNormalizeObservation(Observation observation);
        List<string> ValidateAndNormalizeAllergy(AllergyIntolerance allergy);
        List<string> ValidateAndNormalizeMedication(MedicationRequest medication);
        List<string> ValidateAndNormalizeEncounter(Encounter encounter);
    }
}
