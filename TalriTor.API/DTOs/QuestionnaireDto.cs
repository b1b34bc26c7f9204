/*
 * Answers to risk screening questions. Most are yes/no flags, with an optional BMI, a pain score
 * and a free-text list of extra factors.
 */
using System.Collections.Generic;

namespace TalriTor.API.DTOs
{
    public class QuestionnaireDto
    {
        public bool Smoker { get; set; }
        public bool FamilyHistoryHeartDisease { get; set; }
        /// <summary>
        /// Null means BMI was not given, which is distinct from a value of zero.
        /// </summary>
        public double? Bmi { get; set; }
        public bool PriorHospitalization { get; set; }
        /// <summary>
        /// Nothing in this class enforces the stated range on the pain score.
        /// </summary>
        public int PainScore { get; set; } // 0–10 numeric rating
        public bool Pregnant { get; set; }
        public bool Breastfeeding { get; set; }
        public bool UncontrolledCondition { get; set; }
        public bool NewChronicConditionLast6Months { get; set; }
        public bool MissedMedicationDoses { get; set; }
        public bool RestingHeartRateOver100 { get; set; }
        public bool SevereAllergyHistory { get; set; }
        public List<string> AdditionalFactors { get; set; } = new();
    }
}
