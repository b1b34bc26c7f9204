using SmartFhirApp.Api.Models;

namespace SmartFhirApp.Api.Services;

/// <summary>
/// Computes a structured risk score based on the patient dashboard data.
/// </summary>
public interface IRiskAssessmentService
{
    /// <summary>
    /// Receives the dashboard after the local rule alerts have been appended.
    /// </summary>
    ComputedRiskScoreDto Compute(PatientDashboardDto dashboard);
}
