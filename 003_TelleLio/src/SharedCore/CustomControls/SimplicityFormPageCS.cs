/*
 * Page whose content is a SimplicityFormView pointed at vehicle_status.html, padded 16 units top
 * and bottom, which forwards a GoToSurvey callback to the view's register method.
 */
using TelleLio.Models.Models;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace SharedCore.CustomControls
{
    public class SimplicityFormPageCS : ContentPage
    {
        public SimplicityFormView formView;

        public Action<string> GoToSurvey
        {
            set { formView.RegisterGoToSurveyAction(value); }
        }

        public SimplicityFormPageCS()
        {
            formView = new SimplicityFormView { Uri = "vehicle_status.html" };
            Padding = new Thickness(0, 16, 0, 16);
            Content = formView;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so formView exists before its status
        /// model is built from pReturn.
        /// </summary>
        public SimplicityFormPageCS(VehicleStatusReturn pReturn): this()
        {
            formView.mStatus = new Simplicity.SimplicityFormModel(pReturn);
        }
    }
}
