/*
 * Fills an empty database with a small linked sample: two patients with one condition and one
 * observation each, one allergy, one medication request and one care plan for the first patient,
 * and one decision-support alert per patient. Each record sets its flat columns and a serialized
 * JSON copy of the same data. Groups are added and saved in order, patients first, so rows that
 * reference a patient id are saved after that patient exists. Dates are offsets from the current
 * UTC time, so the sample always looks recent.
 */
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Models;
using System.Text.Json;

namespace TalriTor.API.Data
{
    /// <summary>
    /// A static entry point with no state. Callers pass in the context, and this class does not
    /// dispose it.
    /// </summary>
    public static class SeedData
    {
        /// <summary>
        /// Only the Patient set decides whether seeding runs: if any patient exists, the method
        /// returns before adding anything. EnsureCreated builds the schema only when the database
        /// is missing and does not apply migrations. Each group is saved separately, so a failure
        /// after the patients are saved leaves them in place, and the next call returns early
        /// without retrying the later groups.
        /// </summary>
        public static void Initialize(ApplicationDbContext context)
        {
            // Ensure DB exists
            context.Database.EnsureCreated();

            // If patients already exist, skip seeding
            if (context.Patient.Any())
                return;

            // ============================
            // Seed sample patients
            // ============================

            context.Patient.AddRange(
                new Patient
                {
                    Id = "pt-1001",
                    IdentifierSystem = "urn:uuid:123e4567-e89b-12d3-a456-426614174000",
                    IdentifierValue = "PTN-2025-001",
                    IdentifierUse = "official",
                    GivenName = "Karim",
                    FamilyName = "Haddad",
                    MiddleName = "K",
                    Gender = "male",
                    BirthDate = new DateTime(1980, 5, 4, 0, 0, 0, DateTimeKind.Utc),
                    PatientJson = JsonSerializer.Serialize(new
                    {
                        name = new[]
                        {
                            new { use = "official", family = "Haddad", given = new[] { "Karim", "K" } }
                        }
                    })
                },
                new Patient
                {
                    Id = "pt-1002",
                    IdentifierSystem = "urn:uuid:aaa11111-bbbb-4ccc-8ddd-eeeeffff0000",
                    IdentifierValue = "PTN-2025-002",
                    IdentifierUse = "official",
                    GivenName = "Layla",
                    FamilyName = "Rahman",
                    MiddleName = "M",
                    Gender = "female",
                    BirthDate = new DateTime(1975, 3, 12, 0, 0, 0, DateTimeKind.Utc),
                    PatientJson = JsonSerializer.Serialize(new
                    {
                        name = new[]
                        {
                            new { use = "official", family = "Rahman", given = new[] { "Layla", "M" } }
                        }
                    })
                }
            );
            // Saving patients here, before any dependent group is added, lets later rows reference
            // pt-1001 and pt-1002 as existing keys. The PatientJson name mirrors the columns: the
            // family name plus a given array holding the first and middle name, with use official.
            // Birth dates are built with DateTimeKind.Utc, so they compare with other UTC values
            // without conversion.
            context.SaveChanges();

            // ============================
            // Seed conditions (diabetes, hypertension)
            // ============================

            context.Condition.AddRange(
                new Condition
                {
                    Id = "cond-dm-1001",
                    PatientId = "pt-1001",
                    ClinicalStatus = "active",
                    VerificationStatus = "confirmed",
                    RecordedDate = DateTime.UtcNow.AddDays(-30),
                    ConditionJson = JsonSerializer.Serialize(new
                    {
                        code = new
                        {
                            coding = new[]
                            {
                                new { system = "http://snomed.info/sct", code = "44054006", display = "Type 2 Diabetes Mellitus" }
                            }
                        },
                        onsetDateTime = DateTime.UtcNow.AddDays(-90)
                    })
                },
                new Condition
                {
                    Id = "cond-ht-1002",
                    PatientId = "pt-1002",
                    ClinicalStatus = "active",
                    VerificationStatus = "confirmed",
                    RecordedDate = DateTime.UtcNow.AddDays(-25),
                    ConditionJson = JsonSerializer.Serialize(new
                    {
                        code = new
                        {
                            coding = new[]
                            {
                                new { system = "http://snomed.info/sct", code = "38341003", display = "Hypertension" }
                            }
                        },
                        onsetDateTime = DateTime.UtcNow.AddDays(-60)
                    })
                }
            );
            // Each patient gets one active, confirmed condition, with the code, display and onset
            // kept only in ConditionJson. Offsets count days before now: the first condition was
            // recorded 30 days ago with onset 90 days ago, and the second was recorded 25 days ago
            // with onset 60 days ago. DateTime.UtcNow is read separately for the column and the
            // JSON, so the two timestamps can differ by a few ticks.
            context.SaveChanges();

            // ============================
            // Seed observations (BP, HbA1c, BMI)
            // ============================

            context.Observation.AddRange(
                new Observation
                {
                    Id = "obs-bp-1001",
                    PatientId = "pt-1002",
                    Status = "final",
                    Category = "vital-signs",
                    Code = "85354-9",
                    Display = "Blood pressure systolic & diastolic",
                    EffectiveDateTime = DateTime.UtcNow.AddDays(-2),
                    ObservationJson = JsonSerializer.Serialize(new
                    {
                        resourceType = "Observation",
                        status = "final",
                        code = new
                        {
                            coding = new[]
                            {
                                new { system = "http://loinc.org", code = "85354-9", display = "Blood pressure panel" }
                            },
                            text = "Blood pressure"
                        },
                        valueQuantity = new { value = 160, unit = "mmHg" },
                        effectiveDateTime = DateTime.UtcNow.AddDays(-2)
                    })
                },
                new Observation
                {
                    Id = "obs-hba1c-1002",
                    PatientId = "pt-1001",
                    Status = "final",
                    Category = "laboratory",
                    Code = "4548-4",
                    Display = "Hemoglobin A1c",
                    EffectiveDateTime = DateTime.UtcNow.AddDays(-3),
                    ObservationJson = JsonSerializer.Serialize(new
                    {
                        resourceType = "Observation",
                        status = "final",
                        code = new
                        {
                            coding = new[]
                            {
                                new { system = "http://loinc.org", code = "4548-4", display = "HbA1c %" }
                            },
                            text = "Hemoglobin A1c"
                        },
                        valueQuantity = new { value = 7.8, unit = "%" },
                        effectiveDateTime = DateTime.UtcNow.AddDays(-3)
                    })
                }
            );
            // The observations pair with the conditions: the blood pressure panel, valued 160 mmHg
            // two days ago, belongs to pt-1002, and the HbA1c of 7.8 percent three days ago
            // belongs to pt-1001. Code and Display are also stored as columns, so queries can
            // filter on them without parsing ObservationJson. System.Text.Json with default
            // options keeps property names as written, so valueQuantity and effectiveDateTime are
            // the exact keys stored.
            context.SaveChanges();

            // ============================
            // Seed allergies
            // ============================

            context.AllergyIntolerance.AddRange(
                new AllergyIntolerance
                {
                    Id = "alg-penicillin-1001",
                    PatientId = "pt-1001",
                    ClinicalStatus = "active",
                    VerificationStatus = "confirmed",
                    LastOccurrence = DateTime.UtcNow.AddDays(-120),
                    AllergyJson = JsonSerializer.Serialize(new
                    {
                        resourceType = "AllergyIntolerance",
                        clinicalStatus = "active",
                        verificationStatus = "confirmed",
                        code = new
                        {
                            coding = new[]
                            {
                                new { system = "http://snomed.info/sct", code = "111088007", display = "Penicillin allergy" }
                            },
                            text = "Penicillin allergy"
                        },
                        lastOccurrence = DateTime.UtcNow.AddDays(-120)
                    })
                }
            );
            // The single allergy sets its statuses and a LastOccurrence 120 days back in both the
            // columns and the JSON, while the substance appears only inside AllergyJson. The
            // Substance, Reaction and ReactionSeverity columns keep the model's defaults, so the
            // allergy list projects those defaults for this record.
            context.SaveChanges();

            // ============================
            // Seed medications
            // ============================

            context.MedicationRequest.AddRange(
                new MedicationRequest
                {
                    Id = "med-dm-1001",
                    PatientId = "pt-1001",
                    MedicationCode = "860975", // RxNorm: glipizide 5 mg
                    MedicationDisplay = "Glipizide 5 mg tablet",
                    Status = "active",
                    AuthoredOn = DateTime.UtcNow.AddDays(-10),
                    MedicationRequestJson = JsonSerializer.Serialize(new
                    {
                        resourceType = "MedicationRequest",
                        status = "active",
                        intent = "order",
                        medicationCodeableConcept = new
                        {
                            coding = new[]
                            {
                                new { system = "http://www.nlm.nih.gov/research/umls/rxnorm", code = "860975", display = "Glipizide 5 MG Oral Tablet" }
                            }
                        },
                        authoredOn = DateTime.UtcNow.AddDays(-10),
                        subject = new { reference = "Patient/pt-1001" }
                    })
                }
            );
            // The medication request is authored 10 days back, for the same patient as the
            // diabetes condition. Its JSON adds intent order, a subject reference of the form
            // Patient/{id} that matches PatientId, and a coding whose display text differs
            // slightly from the MedicationDisplay column.
            context.SaveChanges();

            // ============================
            // Seed careplans
            // ============================

            context.CarePlan.AddRange(
                new CarePlan
                {
                    Id = "cp-dm-1001",
                    PatientId = "pt-1001",
                    Title = "Diabetes 90-day Care Plan",
                    Status = "active",
                    Intent = "order",
                    Description = "Intensify medication and quarterly follow-ups.",
                    CreatedDate = DateTime.UtcNow,
                    ActiveFrom = DateTime.UtcNow,
                    CarePlanJson = JsonSerializer.Serialize(new
                    {
                        resourceType = "CarePlan",
                        status = "active",
                        intent = "order",
                        title = "Diabetes 90-day Care Plan",
                        description = "Intensify medication and quarterly follow-ups.",
                        period = new
                        {
                            start = DateTime.UtcNow,
                            end = DateTime.UtcNow.AddDays(90)
                        },
                        subject = new { reference = "Patient/pt-1001" }
                    })
                }
            );
            // The care plan belongs to pt-1001, with CreatedDate and ActiveFrom both stamped at
            // seeding time. Its JSON period runs 90 days from then, so the end falls at about
            // CreatedDate plus 90 days, give or take the ticks between UtcNow reads. The subject
            // reference mirrors PatientId.
            context.SaveChanges();

            // ============================
            // Seed Cds Alerts (Dashboard requirement)
            // ============================

            context.CdsAlert.AddRange(
                new CdsAlert
                {
                    Id = "alert-dm-1001",
                    PatientId = "pt-1001",
                    RuleId = "rule-dm-hba1c-1001",
                    AlertType = "Workflow",
                    Severity = "warning",
                    Status = "open",
                    CreatedDateTime = DateTime.UtcNow.AddMinutes(-15),
                    AlertJson = JsonSerializer.Serialize(new
                    {
                        resourceType = "CdsAlert",
                        alertType = "Workflow",
                        severity = "warning",
                        status = "open",
                        summary = "Diabetes 30-day HbA1c follow-up",
                        detail = "HbA1c 7.8% — escalate medication and schedule follow-up",
                        createdDateTime = DateTime.UtcNow.AddMinutes(-15),
                        cdsCardsJson = new object[] {
                            new {
                                // Card and quick action entries are typed as object arrays, so
                                // entries with different member sets can sit in one array, such as
                                // open_url with a url next to open_modal without one. The
                                // serializer writes each entry's runtime members. The detail text
                                // quotes the 7.8 percent HbA1c seeded above.
                                uuid = "card-uuid-3001",
                                summary = "Recommend medication intensification",
                                indicator = "warning"
                            }
                        },
                        QuickActionsJson = new object[] {
                            new { type = "open_modal", label = "Create Care Plan" },
                            new { type = "open_url", label = "Order HbA1c", url = "https://fhir.example.com/Observation/obs-hba1c-1002" }
                        }
                    })
                },
                new CdsAlert
                {
                    Id = "alert-hypertension-001",
                    PatientId = "pt-1002",
                    RuleId = "rule-ht-bp-1001",
                    AlertType = "Clinical",
                    Severity = "warning",
                    Status = "open",
                    CreatedDateTime = DateTime.UtcNow.AddMinutes(-10),
                    AlertJson = JsonSerializer.Serialize(new
                    {
                        resourceType = "CdsAlert",
                        alertType = "Clinical",
                        severity = "warning",
                        status = "open",
                        summary = "Uncontrolled hypertension",
                        detail = "Consider adjusting antihypertensive therapy",
                        createdDateTime = DateTime.UtcNow.AddMinutes(-10),
                        cdsCardsJson = new object[] {
                            new {
                                // This alert offers four quick actions: two record_action entries
                                // that carry a value, one open_modal and one open_url.
                                uuid = "ht-card-1",
                                summary = "Hypertension management",
                                indicator = "warning"
                            }
                        },
                        QuickActionsJson = new object[] {
                            new { type = "record_action", label = "Prescribe", value = "increase-antihypertensive" },
                            new { type = "record_action", label = "Refer", value = "cardiology" },
                            new { type = "open_modal", label = "Create Care Plan" },
                            new { type = "open_url", label = "Borderline dashboards", url = "https://fhir.example.com/Observation?patient=pt-1002&code=85354-9" }
                        }
                    })
                }
            );
            // The two alerts were created 15 and 10 minutes before seeding, so a newest-first
            // listing puts the pt-1002 alert ahead of the pt-1001 one. Their summary, detail and
            // card fields exist only in AlertJson, while the columns hold the type, severity,
            // status and rule id.
            context.SaveChanges();
        }
    }
}
