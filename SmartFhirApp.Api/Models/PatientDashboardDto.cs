/*
 * Gathers one patient's summary and clinical lists into a single answer; every list starts empty,
 * and the patient and the computed risk start as new objects, so none is null unless set so.
 */
namespace SmartFhirApp.Api.Models;

public class PatientDashboardDto
{
    public PatientSummaryDto Patient { get; set; } = new();
    public List<ConditionSummaryDto> Conditions { get; set; } = new();
    public List<MedicationSummaryDto> MedicationRequests { get; set; } = new();
    public List<ObservationSummaryDto> Observations { get; set; } = new();
    public List<CarePlanSummaryDto> CarePlans { get; set; } = new();
    public List<RiskAssessmentSummaryDto> RiskAssessments { get; set; } = new();
    public List<CdsAlertDto> CdsAlerts { get; set; } = new();
    public List<AllergySummaryDto> Allergies { get; set; } = new();
    /// <summary>
    /// RiskAssessmentService.Compute reads only CdsAlerts, Observations and Conditions and returns
    /// a value of this type.
    /// </summary>
    public ComputedRiskScoreDto ComputedRisk { get; set; } = new();
}
