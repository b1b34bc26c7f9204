using Microsoft.EntityFrameworkCore;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Services
{
    /// <summary>
    /// The CDS rules and risk assessments kept in the database, for the Rules and Risk controllers.
    /// </summary>
    public static partial class MockDataStore
    {
        public static Task<List<CdsRule>> GetAllCdsRulesAsync() =>
            RequestServices.Db.CdsRules.OrderBy(r => r.Id).ToListAsync();

        public static Task<CdsRule?> GetCdsRuleByIdAsync(int id) =>
            RequestServices.Db.CdsRules.FirstOrDefaultAsync(r => r.Id == id);

        public static async Task<CdsRule> CreateCdsRuleAsync(CdsRuleRequestDto request)
        {
            var rule = new CdsRule();
            // Add starts tracking the blank rule, then SetValues copies the request's same-named
            // properties onto it, so properties the DTO lacks keep their defaults.
            RequestServices.Db.CdsRules.Add(rule).CurrentValues.SetValues(request);
            await RequestServices.Db.SaveChangesAsync();
            return rule;
        }

        public static async Task<CdsRule?> UpdateCdsRuleAsync(int id, CdsRuleRequestDto request)
        {
            var rule = await GetCdsRuleByIdAsync(id);
            if (rule == null) return null;
            // Only properties the DTO shares by name are overwritten; the rest keep their stored
            // values.
            RequestServices.Db.Entry(rule).CurrentValues.SetValues(request);
            await RequestServices.Db.SaveChangesAsync();
            return rule;
        }

        public static async Task<bool> DeleteCdsRuleAsync(int id)
        {
            var rule = await GetCdsRuleByIdAsync(id);
            if (rule == null) return false;
            RequestServices.Db.CdsRules.Remove(rule);
            await RequestServices.Db.SaveChangesAsync();
            return true;
        }

        public static Task<List<RiskAssessment>> GetAllRiskAssessmentsAcrossPatientsAsync() =>
            RequestServices.Db.RiskAssessments.Include(r => r.Patient).OrderByDescending(r => r.CreatedDate).ToListAsync();

        /// <summary>
        /// Both ids must match, so an assessment is never returned under another patient's id.
        /// </summary>
        public static Task<RiskAssessment?> GetRiskAssessmentByIdAsync(string patientId, string id) =>
            RequestServices.Db.RiskAssessments.FirstOrDefaultAsync(r => r.Id == id && r.PatientId == patientId);

        public static async Task<RiskAssessment> CreateRiskAssessmentAsync(RiskAssessment assessment)
        {
            RequestServices.Db.RiskAssessments.Add(assessment);
            await RequestServices.Db.SaveChangesAsync();
            return assessment;
        }

        /// <summary>
        /// Saves every change this request's context tracks, so the assessment must have been
        /// loaded through it.
        /// </summary>
        public static Task UpdateRiskAssessmentAsync(RiskAssessment assessment) =>
            RequestServices.Db.SaveChangesAsync();

        public static async Task DeleteRiskAssessmentAsync(string patientId, string id)
        {
            var assessment = await GetRiskAssessmentByIdAsync(patientId, id);
            // A missing assessment is ignored, unlike DeleteCdsRuleAsync, which reports false.
            if (assessment == null) return;
            RequestServices.Db.RiskAssessments.Remove(assessment);
            await RequestServices.Db.SaveChangesAsync();
        }
    }
}
