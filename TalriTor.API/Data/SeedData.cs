/*
 * Creates the database if it is missing, then adds three default CDS rules the first time it runs,
 * one for each rule type the request DTO accepts. All three are added in a single SaveChanges
 * call. Calling Initialize again on the same database adds nothing once any rule exists.
 */
using TalriTor.API.Models;

namespace TalriTor.API.Data;

public static class SeedData
{
    public static void Initialize(ApplicationDbContext context)
    {
        // EnsureCreated builds the schema from the model only when the database does not exist. An
        // existing database is left as it is, even if the model has since changed, and migrations
        // are not applied.
        context.Database.EnsureCreated();

        // Any rule at all skips seeding. A database holding only custom rules gets no defaults,
        // and a deleted default is not restored.
        if (context.CdsRules.Any()) return;

        // Each rule's parameters are stored as a raw JSON string. The threshold rule's parameters
        // are an empty object.
        context.CdsRules.AddRange(
            new CdsRule
            {
                RuleId = "rule-allergy-aspirin-warfarin",
                RuleType = "AllergyDrugConflict",
                Description = "Alert if patient has allergy to a medication being prescribed",
                ParametersJson = "{\"conflictPairs\":[[\"aspirin\",\"warfarin\"],[\"penicillin\",\"amoxicillin\"],[\"nsaid\",\"ibuprofen\"],[\"ace inhibitor\",\"lisinopril\"]]}",
                Severity = "critical",
                Recommendation = "Review patient allergies before prescribing this medication.",
                Enabled = true
            },
            new CdsRule
            {
                RuleId = "rule-lab-high",
                RuleType = "ObservationThreshold",
                Description = "Alert on abnormal lab values",
                ParametersJson = "{}",
                Severity = "warning",
                Recommendation = "Review abnormal lab results and consider follow-up.",
                Enabled = true
            },
            new CdsRule
            {
                RuleId = "rule-hypertension-bp-gap",
                RuleType = "ConditionMedicationGap",
                Description = "Patients with hypertension should have BP monitoring",
                ParametersJson = "{\"conditionSystem\":\"http://snomed.info/sct\",\"conditionCode\":\"38341003\",\"requiredObservationCodes\":[\"http://loinc.org|85354-9\"]}",
                Severity = "warning",
                Recommendation = "Document blood pressure readings for this hypertensive patient.",
                Enabled = true
            }
        );

        // Nothing reaches the database until this call, which writes all three rules together.
        context.SaveChanges();
    }
}
