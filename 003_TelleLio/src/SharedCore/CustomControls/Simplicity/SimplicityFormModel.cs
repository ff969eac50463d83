/*
 * Builds display data for a vehicle repair status screen from a VehicleStatusReturn. This covers
 * an embedded status image as base64, localized labels, the next stage, and claim, repair location
 * and vehicle details from the first job admin. It also builds a history list with one entry per
 * status code, marked completed by comparing its index with the current status index and filled
 * with timestamps and pending survey links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Graphics.Drawables;
using TelleLio.Models.Models;
using BookItCore;


namespace SharedCore.CustomControls.Simplicity
{
    /// <summary>
    /// One row of the status history. Subtitle holds a timestamp or, for the last step, the
    /// estimated delivery date.
    /// </summary>
    public class SimplicityFormHistoryModel
    {
        public string Title { get; set; }
        public bool Completed { get; set; }
        public string Subtitle { get; set; }
        public bool HasSurvey { get; set; }
        public string SurveyLink { get; set; }
        public string SurveyLinkTitle { get; set; }
        public bool IsSurveyPending { get; set; }
        public SimplicityFormHistoryModel() { }
    }

    public class SimplicityFormModel
    {
        /// <summary>
        /// Starts with an empty history. The VehicleStatusReturn constructor does not call this
        /// one, so there History stays null unless the status has job admins.
        /// </summary>
        public SimplicityFormModel()
        {
            History = new List<SimplicityFormHistoryModel>();
        }
        public string DeliveryLabel { get; set; }
        public string DeliveryDate { get; set; }
        public string StatusTitle { get; set; }
        public int StatusPercentage { get; set; }
        public string StatusCode { get; set; }
        public bool HasNextStage { get; set; }
        public string NextStage { get; set; }
        public string NextStageStatusCode { get; set; }

        public string NextStageDescription { get; set; }
        public string Claim { get; set; }
        public string ShowDetailsLabel { get; set; }
        public string StatusImageBase64 { get; set; }
        public string RO { get; set; }
        public string LocationName { get; set; }
        public string LocationAddress { get; set; }
        public string VehicleYear { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }

        public bool HasSurveyLink { get; set; }
        public string SurveyLink { get; set; }
        public string SurveyButtonLabel { get; set; }

        public List<SimplicityFormHistoryModel> History { get; set; }

        public SimplicityFormModel(VehicleStatusReturn pRet)
        {
            // The image name comes from the trimmed status code, for example " RP " gives the
            // resource "Images.VehicleStatus.Simplicity_VehicleStatus_RP.png". A null
            // CurrentStatusCode throws here.
            string resource = "Simplicity_VehicleStatus_" + pRet.CurrentStatusCode.Trim() + ".png";

            byte[] test = ResourceLoader.GetEmbeddedResourceBytes(Assembly.GetAssembly(typeof(ResourceLoader)), "Images.VehicleStatus." + resource);

            // When the resource lookup returns null, StatusImageBase64 stays null.
            if(test != null)
            {
                StatusImageBase64 = Convert.ToBase64String(test);
            }
            

            // Keeps the code untrimmed, unlike the image name above.
            StatusCode = pRet.CurrentStatusCode;

            StatusTitle = pRet.CurrentStatusTitle;
            // Starts with the estimated-date label and switches to the plain delivery label only
            // when the date is guaranteed.
            DeliveryLabel = AppLocalization.Labels.Simplicity_Estimated_DeliveryDate;
            DeliveryDate = pRet.EstDeliveryDate;
            if (pRet.IsDeliveryDateGuaranteed)
            {
                DeliveryLabel = AppLocalization.Labels.Simplicity_DeliveryDate;
            }

            StatusPercentage = pRet.ProgressCompletionPercentageInt;

            if (!string.IsNullOrWhiteSpace(pRet.NextStatusCode))
            {
                HasNextStage = true;
                // The stage text carries HTML strong tags around the localized label, so it must
                // be rendered as HTML.
                NextStage = "<strong>" + AppLocalization.Labels.Simplicity_NextStage + "</strong>: " + pRet.NextStatusTitle;
                NextStageStatusCode = pRet.NextStatusCode;

                NextStageDescription = pRet.NextStatusDescription;
            }
            else
            {
                HasNextStage = false;
            }

            if (pRet.JobAdmins != null && pRet.JobAdmins.Count > 0)
            {
                // Only the first job admin supplies the claim, RO, location, history and vehicle
                // data.
                var claim = pRet.JobAdmins.First();

                if (!string.IsNullOrWhiteSpace(claim.Claim))
                {
                    Claim = AppLocalization.Labels.Simplicity_InsuranceNumber + " " + claim.Claim;
                }

                // The RO value is truncated to a whole number, for example 1234.9 gives "RO #
                // 1234".
                RO = "RO # " + Math.Truncate((decimal)claim.Ro).ToString();
                LocationName = "<strong>" + AppLocalization.Labels.Simplicity_RepairLocation + "</strong>: " + claim.RepairLocationName;
                LocationAddress = claim.RepairLocationAddress;
                History = new List<SimplicityFormHistoryModel>();
                // StatusTitles is read by the same index as StatusCodes, so it must have at least
                // as many entries.
                for (int i = 0; i < claim.StatusCodes.Count; i++)
                {
                    string code = claim.StatusCodes[i];
                    string title = claim.StatusTitles[i];
                    // A step counts as completed when its index is at or before the current index,
                    // for example current index 2 completes steps 0, 1 and 2.
                    bool completed = pRet.CurrentStatusIndex >= i;

                    SimplicityFormHistoryModel item = new SimplicityFormHistoryModel { Title = title, Completed = completed };


                    // Every matched entry shares the same Status, so the ordering keeps their
                    // stored order and LastOrDefault takes the last one stored.
                    var statusesWithCode = claim.StatusHistories.OrderBy(r => r.Status).Where(r => r.Status == code);
                    var statusWithCode = statusesWithCode.LastOrDefault();

                    if (item.Completed)
                    {
                        // Completed steps show when the status was entered, as month name, day,
                        // year and 12-hour time, in the current culture. A completed step with no
                        // history entry gets "", and steps not yet reached keep a null subtitle.
                        item.Subtitle = (statusWithCode != null) ? statusWithCode.EnteredStatusOn.ToString("MMMM d, yyyy hh:mm tt") : "";
                    }


                    //if status has pending Survey then fill the details in

                    if (claim.PendingSurveyLinks != null && claim.PendingSurveyLinks.Count > 0 && claim.PendingSurveyLinks.Any(r => r.StatusCode == code))
                    {
                        // Uses the first pending survey whose status code matches this step.
                        var statusWithSurvey = claim.PendingSurveyLinks.Where(r => r.StatusCode == code).First();
                        item.HasSurvey = statusWithSurvey.HasSurvey;
                        item.IsSurveyPending = statusWithSurvey.IsSurveyPending;
                        item.SurveyLink = statusWithSurvey.SurveyLink;
                        item.SurveyLinkTitle = AppLocalization.Labels.common_takeASurvey;
                    }

                    // The last step always shows the estimated delivery date, replacing any
                    // timestamp set above.
                    if (i == claim.StatusCodes.Count - 1)
                    {
                        item.Subtitle = pRet.EstDeliveryDate;
                    }

                    History.Add(item);

                    // These values are the same on every pass and are only set when there is at
                    // least one status code.
                    VehicleYear = claim.Year;
                    VehicleMake = claim.Make;
                    VehicleModel = claim.Model;

                }
            }

            // Set whether or not job admins exist.
            ShowDetailsLabel = AppLocalization.Labels.common_showDetails;
            HasSurveyLink = pRet.DoesStatusHaveSurvey;
            SurveyLink = pRet.SurveyLink;
            SurveyButtonLabel = pRet.SurveyButtonTitle;


        }
    }
}
