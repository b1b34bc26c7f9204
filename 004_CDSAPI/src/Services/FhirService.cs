using CDS.API.DTOs;
using CDS.API.Models;

namespace CDS.API.Services;

public class FhirService
{
    public async Task<PatientDto>
        GetPatientAsync(string patientId)
    {
        return new PatientDto
        {
            Id = "101",
            Name = "John Doe",
            Age = 65,
            Gender = "Male"
        };
    }

    public async Task<List<ConditionModel>>
        GetConditionsAsync(string patientId)
    {
        return new List<ConditionModel>
        {
            new ConditionModel
            {
                Id = "hypertension",

                ConditionName = "Hypertension",

                ClinicalStatus = "Active",

                VerificationStatus = "Confirmed",

                RecordedDate = DateTime.Now
            }
        };
    }

    public List<AllergyModel>
        GetAllergies(string patientId)
    {
        return new List<AllergyModel>
        {
            new AllergyModel
            {
                Id = "penicillin",

                AllergyName = "Penicillin",

                Criticality = "High",

                ClinicalStatus = "Active"
            }
        };
    }

    public List<MedicationModel>
        GetMedications(string patientId)
    {
        return new List<MedicationModel>
        {
            new MedicationModel
            {
                Id = "1",

                MedicationName = "Ibuprofen",

                Status = "Active",

                Dosage = "400mg"
            },

            new MedicationModel
            {
                Id = "2",

                MedicationName = "Alcohol Consumption",

                Status = "Active",

                Dosage = "Regular"
            }
        };
    }
    public List<ObservationModel>
    GetObservations(
        string patientId)
    {
        return new List<ObservationModel>
        {
            new ObservationModel
            {
                Id = "BP-1",

                ObservationName =
                    "Blood Pressure",

                Value =
                    "165/100",

                Unit =
                    "mmHg",

                EffectiveDate =
                    DateTime.UtcNow
            },

            new ObservationModel
            {
                Id = "HBA1C-1",

                ObservationName =
                    "HbA1c",

                Value =
                    "7.2",

                Unit =
                    "%",

                EffectiveDate =
                    DateTime.UtcNow
            }
        };
    }

    public EncounterModel
GetEncounter(
    string patientId)
    {
        return new EncounterModel
        {
            Id = "ENC1",

            EncounterType =
                "Outpatient Visit",

            Status =
                "Finished",

            Location =
                "Care Clinic",

            EncounterDate =
                DateTime.UtcNow
        };
    }
}
