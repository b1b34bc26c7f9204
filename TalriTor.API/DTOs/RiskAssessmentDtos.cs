/*
 * Holds the answers to a risk questionnaire and the shape of an assessment result. The
 * questionnaire combines yes/no factors, an optional BMI, a pain score and free-text extra
 * factors. The result gives a score, a level and the factors behind it.
 */
using System;
using System.Collections.Generic;

namespace TalriTor.API.DTOs
{
    public class QuestionnaireDto
    {
        public bool Smoker { get; set; }
        public bool FamilyHistoryHeartDisease { get; set; }
        /// <summary>
        /// Null means no BMI was given, which is distinct from zero.
        /// </summary>
        public double? Bmi { get; set; }
        public bool PriorHospitalization { get; set; }
        public int PainScore { get; set; }
        public bool Pregnant { get; set; }
        public bool Breastfeeding { get; set; }
        public bool UncontrolledCondition { get; set; }
        public bool NewChronicConditionLast6Months { get; set; }
        public bool MissedMedicationDoses { get; set; }
        public bool RestingHeartRateOver100 { get; set; }
        public bool SevereAllergyHistory { get; set; }
        /// <summary>
        /// Null and an empty list both mean no extra factors were given.
        /// </summary>
        public List<string>? AdditionalFactors { get; set; }
    }

    public class RiskAssessmentResultDto
    {
        public string PatientId { get; set; } = null!;
        public int Score { get; set; }
        public string RiskLevel { get; set; } = null!;
        /// <summary>
        /// Starts as an empty list, so a result with no contributing factors serializes as an empty
        /// array rather than null.
        /// </summary>
        public List<string> ContributingFactors { get; set; } = new();
        public DateTime AssessedDate { get; set; }
    }
}
