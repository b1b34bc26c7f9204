/*
 * Checks incoming entities and returns their error messages, an empty list meaning valid. The
 * patient and observation checks also change the object in place (trimmed names, a filled-in
 * effective date), so callers see normalized values even when errors are returned. The other
 * methods only check one or two fields each.
 */
using System.Text.RegularExpressions;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Services
{
    public class ValidationService : IValidationService
    {
        public List<string> ValidateAndNormalizePatient(Patient patient)
        {
            var errors = new List<string>();

            if (string.IsNullOrWhiteSpace(patient.FamilyName))
                errors.Add("FamilyName is required");
            // Trimming runs after the check, so "  A " passes and becomes "A", while a null name
            // stays null and has already been reported.
            patient.FamilyName = patient.FamilyName?.Trim();

            if (string.IsNullOrWhiteSpace(patient.GivenName))
                errors.Add("GivenName is required");
            patient.GivenName = patient.GivenName?.Trim();

            // Compared after lower-casing, so "Male" passes, but the stored Gender keeps its
            // original case; a null gender fails because the list never contains null.
            if (!new[] { "male", "female", "other", "unknown" }.Contains(patient.Gender?.ToLower()))
                errors.Add("Gender is invalid");

            if (patient.BirthDate > DateTime.UtcNow)
                errors.Add("BirthDate cannot be in the future");

            if (!string.IsNullOrEmpty(patient.Email) && !Regex.IsMatch(patient.Email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                errors.Add("Email format is invalid");

            return errors;
        }

        public List<string> ValidateAndNormalizeCondition(Condition condition)
        {
            var errors = new List<string>();

            if (string.IsNullOrWhiteSpace(condition.Code))
                errors.Add("Code is required");

            // A null OnsetDate compares as false, so a condition with no onset passes this check.
            if (condition.OnsetDate > DateTime.UtcNow)
                errors.Add("OnsetDate cannot be future");

            return errors;
        }

        public List<string> ValidateAndNormalizeObservation(Observation observation)
        {
            var errors = new List<string>();

            if (string.IsNullOrWhiteSpace(observation.Code))
                errors.Add("Code is required");

            if (observation.ValueQuantity.HasValue && string.IsNullOrWhiteSpace(observation.ValueUnit))
                errors.Add("ValueUnit is required when ValueQuantity is provided");

            // Only an unset effective date is filled, with the time of validation in UTC.
            if (observation.EffectiveDate == default)
                observation.EffectiveDate = DateTime.UtcNow;

            return errors;
        }

        public List<string> ValidateAndNormalizeAllergy(AllergyIntolerance allergy)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(allergy.Substance)) errors.Add("Substance is required");
            return errors;
        }

        public List<string> ValidateAndNormalizeMedication(MedicationRequest medication)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(medication.Medication)) errors.Add("Medication is required");
            return errors;
        }

        public List<string> ValidateAndNormalizeEncounter(Encounter encounter)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(encounter.Status)) errors.Add("Status is required");
            return errors;
        }
    }
}
