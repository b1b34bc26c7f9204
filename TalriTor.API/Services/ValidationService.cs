/*
 * Validates and normalizes incoming clinical models. Each method handles one entity type, changes
 * it in place to fill defaults or fix case, and returns readable warnings for what it changed or
 * found doubtful. Hard failures throw ValidationException instead of appearing in the list, so
 * callers handle them apart from the warnings. The ICD-10 and LOINC patterns are compiled once and
 * shared by all calls.
 */
using System.Text.RegularExpressions;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Services;

/// <summary>
/// Thrown for input the service refuses outright. It carries only a message.
/// </summary>
public class ValidationException : Exception
{
    public ValidationException(string message) : base(message) { }
}

public class ValidationService : IValidationService
{
    /// <summary>
    /// A capital letter, two digits and an optional dot with one to four digits or capitals.
    /// "E11.9" and "J45" match, while "e11.9" and "E1" do not.
    /// </summary>
    private static readonly Regex Icd10Pattern = new("^[A-Z][0-9]{2}(\\.[0-9A-Z]{1,4})?$", RegexOptions.Compiled);
    /// <summary>
    /// One to six digits, a hyphen and one digit, such as "2345-7". Only the shape is tested, not
    /// the check digit.
    /// </summary>
    private static readonly Regex LoincPattern = new("^[0-9]{1,6}-[0-9]$", RegexOptions.Compiled);

    public List<string> ValidateAndNormalizePatient(Patient patient)
    {
        List<string> warnings = [];
        // Throws before any default is applied, so a rejected patient is left unchanged.
        if (patient.BirthDate > DateTime.UtcNow)
        {
            throw new ValidationException("Patient.birthDate cannot be in the future.");
        }

        if (string.IsNullOrWhiteSpace(patient.MedicalRecordNumber))
        {
            // Takes the first eight hex digits of a fresh GUID and uppercases them. The result is
            // random on each call.
            patient.MedicalRecordNumber = $"MRN-{Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant()}";
            warnings.Add("Generated Medical Record Number.");
        }

        // Trims and lowercases, so " Female " is stored as "female".
        patient.Gender = patient.Gender.Trim().ToLowerInvariant();
        return warnings;
    }

    public List<string> ValidateAndNormalizeCondition(Condition condition)
    {
        List<string> warnings = [];
        // A blank code is skipped without a warning. A code that does not match only warns and is
        // kept as sent.
        if (!string.IsNullOrWhiteSpace(condition.ConditionCode) && !Icd10Pattern.IsMatch(condition.ConditionCode))
        {
            warnings.Add($"Condition code '{condition.ConditionCode}' does not match ICD-10 pattern.");
        }

        // Only the code is tested. The display is overwritten to match whenever the code is
        // defaulted.
        if (string.IsNullOrWhiteSpace(condition.ClinicalStatusCode))
        {
            condition.ClinicalStatusCode = "active";
            condition.ClinicalStatusDisplay = "Active";
            warnings.Add("Condition clinical status defaulted to active.");
        }

        // Runs after the status default, so a condition rejected here may already have had its
        // status fields set.
        if (condition.OnsetDateTime > DateTime.UtcNow)
        {
            throw new ValidationException("Condition onset date cannot be in the future.");
        }

        return warnings;
    }

    public List<string> ValidateAndNormalizeObservation(Observation observation)
    {
        List<string> warnings = [];
        if (!string.IsNullOrWhiteSpace(observation.ObservationCode) && !LoincPattern.IsMatch(observation.ObservationCode))
        {
            warnings.Add($"Observation code '{observation.ObservationCode}' does not match expected LOINC pattern.");
        }

        // Allows five minutes ahead of UTC now. DateTimeOffset comparison uses the instant, so
        // values with other offsets compare correctly.
        if (observation.EffectiveDateTime.HasValue && observation.EffectiveDateTime.Value > DateTimeOffset.UtcNow.AddMinutes(5))
        {
            throw new ValidationException("Observation effective date cannot be in the future.");
        }

        return warnings;
    }

    public List<string> ValidateAndNormalizeAllergy(AllergyIntolerance allergy)
    {
        List<string> warnings = [];
        if (string.IsNullOrWhiteSpace(allergy.Criticality))
        {
            // Defaulting and lowercasing happen together, so "HIGH" becomes "high" and a blank
            // value becomes "low". Any other value is kept as given.
            allergy.Criticality = "low";
            warnings.Add("Allergy criticality defaulted to low.");
        }

        allergy.Criticality = allergy.Criticality.ToLowerInvariant();
        return warnings;
    }

    public List<string> ValidateAndNormalizeMedication(MedicationRequest medication)
    {
        List<string> warnings = [];
        // Each field defaults on its own, so a request with neither field set returns two
        // warnings.
        if (string.IsNullOrWhiteSpace(medication.Status))
        {
            medication.Status = "active";
            warnings.Add("Medication status defaulted to active.");
        }

        if (string.IsNullOrWhiteSpace(medication.Intent))
        {
            medication.Intent = "order";
            warnings.Add("Medication intent defaulted to order.");
        }

        return warnings;
    }

    public List<string> ValidateAndNormalizeEncounter(Encounter encounter)
    {
        List<string> warnings = [];
        // Checked before the status default. A rejected encounter keeps its original status.
        if (encounter.PeriodStart > encounter.PeriodEnd)
        {
            throw new ValidationException("Encounter start date cannot be after end date.");
        }

        // A blank status becomes "finished", unlike the "active" defaults used for conditions and
        // medications.
        if (string.IsNullOrWhiteSpace(encounter.Status))
        {
            encounter.Status = "finished";
            warnings.Add("Encounter status defaulted to finished.");
        }

        return warnings;
    }
}
