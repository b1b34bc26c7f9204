/*
 * Unit tests that call RuleEngineService.EvaluateRules directly with one allergy, one medication
 * and a Blood Pressure plus an HbA1c observation, all built by Evaluate, and compare the alert
 * titles that come out. The rules are read from the working directory, so one test points it at an
 * empty folder and another switches the current culture, each restoring the old value in a finally
 * block so later tests see the usual setup.
 */
extern alias app;
using System.Globalization;

namespace CDS.API.Tests;

using app::CDS.API.Models;
using app::CDS.API.Services;

/// <summary>The rules of RuleEngine/ClinicalRules.json, as shipped with the program.</summary>
public class RuleEngineTests
{
    [Theory]
    [InlineData("Penicillin", "Amoxicillin", "120/80", "5.4", "Penicillin Allergy Conflict")]
    [InlineData("", "", "165/100", "5.4", "Hypertension Risk")]
    [InlineData("", "", "120/80", "7.2", "Metabolic Risk")]
    [InlineData("Penicillin", "Ibuprofen", "139/90", "6.9", "")]
    [InlineData("penicillin", "AMOXICILLIN", "120/80", "5.4", "Penicillin Allergy Conflict")]
    public void Each_rule_raises_its_alert_only_when_met(string allergy, string medication, string bloodPressure, string hba1c, string alerts)
    {
        // The titles are joined with commas, so an empty string means no alert and more than one
        // alert must come in this order.
        Assert.Equal(alerts, string.Join(",", Evaluate(allergy, medication, bloodPressure, hba1c).Select(a => a.Title)));
    }

    [Fact]
    public void A_dotted_HbA1c_reads_the_same_under_a_comma_culture()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as its decimal separator and a dot to group thousands, so parsing
        // "6.9" with the current culture could read 69 and wrongly cross the HbA1c threshold.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Empty(Evaluate("", "", "120/80", "6.9"));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Without_the_rules_file_no_alert_is_raised()
    {
        var workingDirectory = Directory.GetCurrentDirectory();
        // A new empty temporary folder holds no rules file, so every input, even one meeting all
        // three rules, must raise nothing.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        try
        {
            Assert.Empty(Evaluate("Penicillin", "Amoxicillin", "165/100", "7.2"));
        }
        finally
        {
            Directory.SetCurrentDirectory(workingDirectory);
        }
    }

    private static List<AlertModel> Evaluate(string allergy, string medication, string bloodPressure, string hba1c) =>
        new RuleEngineService().EvaluateRules(
            [new AllergyModel { AllergyName = allergy }],
            [new MedicationModel { MedicationName = medication }],
            [new ObservationModel { ObservationName = "Blood Pressure", Value = bloodPressure }, new ObservationModel { ObservationName = "HbA1c", Value = hba1c }]);
}
