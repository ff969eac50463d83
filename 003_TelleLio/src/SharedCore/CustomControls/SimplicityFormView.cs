/*
 * WebView subclass that holds a Uri bindable property, an optional status model and one callback
 * for going to a survey. InvokeAction routes incoming messages by name, and only "goToSurvey"
 * reaches the callback. Cleanup drops the callback, after which such messages do nothing.
 */
using SharedCore.CustomControls.Simplicity;
using System;
using Microsoft.Maui.Controls;

namespace SharedCore.CustomControls
{
    public class SimplicityFormView : WebView
    {
        public SimplicityFormModel mStatus;

        public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(StripeFormView),
            defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        Action<string> mGoToSurveyAction;

        // Register a method to be invoked when the user chooses to go to the survey.
        public void RegisterGoToSurveyAction(Action<string> callback)
        {
            mGoToSurveyAction = callback;
        }

        public void Cleanup()
        {
            mGoToSurveyAction = null;
        }

        public void InvokeAction(string pData, string pScriptName)
        {
            // Null data is ignored. An unknown script name does nothing. An exception thrown by
            // the callback is written to the console and not raised to the caller.
            if (pData == null)
            {
                return;
            }

            try
            {
                if (pScriptName == "goToSurvey")
                    mGoToSurveyAction?.Invoke(pData);
            }
            catch (Exception e)
            {
                Console.WriteLine("SharedCore.CustomControls.SimplicityFormView.InvokeAction: " + e.Message);
            }
        }
    }
}
