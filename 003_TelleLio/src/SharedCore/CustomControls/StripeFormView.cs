/*
 * WebView subclass for a card form that keeps three callbacks and dispatches named messages to
 * them through InvokeAction. A "getToken" message carries JSON whose token, brand and last4 fields
 * are passed on with a freshly constructed BIAddress and false. "showError" passes its raw data,
 * and "removeError" passes nothing. Cleanup clears all three callbacks.
 */
using TelleLio.Models.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;

namespace SharedCore.CustomControls
{
    public class StripeFormView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(StripeFormView),
            defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        Func<string, string, string, BIAddress, bool, System.Threading.Tasks.Task> mSaveCardAction;
        Action<string> mShowErrorAction;
        Action mRemoveErrorAction;

        // Register a method to be invoked when the user has completed the credit card form.
        public void RegisterGetTokenAction(Func<string, string, string, BIAddress, bool, System.Threading.Tasks.Task> callback)
        {
            mSaveCardAction = callback;
        }

        // Register a method to be invoked when the user needs to see error information.
        public void RegisterShowErrorAction(Action<string> callback)
        {
            mShowErrorAction = callback;
        }

        public void RegisterRemoveErrorAction(Action callback)
        {
            mRemoveErrorAction = callback;
        }

        public void Cleanup()
        {
            mSaveCardAction = null;
            mShowErrorAction = null;
            mRemoveErrorAction = null;
        }

        // Invoke user's registered handler method.
        public async System.Threading.Tasks.Task InvokeAction(string pData, string pScriptName)
        {
            // Null data returns at once. Names other than the three cases fall through the switch
            // with no effect.
            if (pData == null)
            {
                return;
            }

            try
            {
                switch (pScriptName)
                {
                    case "getToken":
                        // Data must be a JSON object whose values read as strings. For example,
                        // {"token":"t1","brand":"b","last4":"1234"} yields the arguments t1, b and
                        // 1234. A missing key throws KeyNotFoundException, and malformed JSON
                        // throws from the deserializer; both are caught below.
                        var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(pData);
                        BIAddress address = new BIAddress();
						// The callback's Task is awaited, so a fault inside it is also caught and
						// logged here.
						await mSaveCardAction.Invoke(values["token"], values["brand"], values["last4"], address, false);
                        break;
                    case "showError":
						mShowErrorAction?.Invoke(pData);
                        break;
                    case "removeError":
                        mRemoveErrorAction?.Invoke();
                        break;
                }
            }
            catch (Exception e)
            {
                // Every error ends as a console line, and the returned Task completes normally.
                Console.WriteLine("SharedCore.CustomControls.StripeFormView.InvokeAction: " + e.Message);
            }
        }
    }
}
