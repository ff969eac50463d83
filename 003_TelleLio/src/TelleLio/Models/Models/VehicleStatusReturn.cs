/*
 * A data-only reply about one repair order's status. It extends CustomerLocationRO with the
 * current and next stage, a delivery estimate, a completion percentage and an optional survey, and
 * it holds no logic.
 */
using System;

namespace TelleLio.Models.Models
{
    /// <summary>
    /// Status of one repair order: current and next stage, delivery date, progress and survey.
    /// </summary>
    public class VehicleStatusReturn : CustomerLocationRO
    {
        public string CurrentStatusCode { get; set; }
        public string CurrentStatusTitle { get; set; }
        public int CurrentStatusIndex { get; set; }
        public string NextStatusCode { get; set; }
        public string NextStatusTitle { get; set; }
        public string NextStatusDescription { get; set; }
        /// <summary>
        /// This is nullable, so a reply may carry no estimated delivery date at all.
        /// </summary>
        public DateTime? EstDeliveryDateValue { get; set; }
        public bool IsDeliveryDateGuaranteed { get; set; }
        /// <summary>
        /// Completion is a whole-number percentage.
        /// </summary>
        public int ProgressCompletionPercentageInt { get; set; }
        /// <summary>
        /// SurveyLink and SurveyButtonTitle go with this flag.
        /// </summary>
        public bool DoesStatusHaveSurvey { get; set; }
        public string SurveyLink { get; set; }
        public string SurveyButtonTitle { get; set; }
    }
}
