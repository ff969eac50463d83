/*
 * A WebView that turns named messages with JSON payloads into calls on registered callbacks: page
 * height changes, form validation results, touch start and end, and form submission. Each kind
 * holds a single callback, so registering again replaces the earlier one, and Cleanup clears all
 * of them. InvokeAction parses and dispatches the messages, while ApplyHeight and CheckValidation
 * call the height and validation callbacks directly.
 */
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;

namespace SharedCore.CustomControls
{
    public class FormExtView : WebView
    {
        /// <summary>
        /// Two-way binding, so a change to Uri on the view also flows back to a bound source.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
                                "Uri",
                                typeof(string),
                                typeof(FormExtView),
                                default(string),
                                BindingMode.TwoWay);

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }


        // --- Callback Functions ---
        private Action<int> mResizeAction;
        private Action<bool> mValidationAction;
        private Action mTouchStart;
        private Action mTouchEnd;
        private Action mSubmittedAction;

        public void RegisterResizeAction(Action<int> callback)
        {
            mResizeAction = callback;
        }

        public void RegisterValidationAction(Action<bool> callback)
        {

            mValidationAction = callback;
        }

        public void RegisterTouchStartAction(Action callback)
        {
            mTouchStart = callback;
        }

        public void RegisterTouchEndAction(Action callback)
        {
            mTouchEnd = callback;
        }

        public void RegisterSubmittedAction(Action callback)
        {
            mSubmittedAction = callback;
        }

        /// <summary>
        /// Sets every callback to null, after which InvokeAction ignores every message.
        /// </summary>
        public void Cleanup()
        {
            mResizeAction = null;
            mValidationAction = null;
            mTouchStart = null;
            mTouchEnd = null;
            mSubmittedAction = null;
        }

        /// <summary>
        /// Calls the handler without a null check, so a resize callback must be registered first or
        /// a NullReferenceException is thrown.
        /// </summary>
        public void ApplyHeight(int pHeight)
        {
            mResizeAction.Invoke(pHeight);
        }

        /// <summary>
        /// Has the same precondition as ApplyHeight: without a registered validation callback it
        /// throws NullReferenceException.
        /// </summary>
        public void CheckValidation(bool pIsValid)
        {
            mValidationAction.Invoke(pIsValid);
        }

        /// <summary>
        /// pData is JSON; for "resize" it must parse as a number (e.g. "320.5"), for "validation" as a
        /// bool ("true"). A parse failure is logged and the handler is not called. Unknown script
        /// names do nothing.
        /// </summary>
        public async Task InvokeAction(string pData, string pScriptName)
        {
            try
            {
                switch (pScriptName)
                {
                    case "resize":
                        // The height is rounded up, for example "320.2" becomes 321, and a whole
                        // number such as "300" stays 300.
                        int resize = (int)Math.Ceiling(JsonConvert.DeserializeObject<double>(pData));
                        mResizeAction?.Invoke(resize);
                        break;
                    case "validation":
                        bool val = JsonConvert.DeserializeObject<bool>(pData);
                        mValidationAction?.Invoke(val);

                        break;
                    // The touch and submitted messages ignore pData and only run their callbacks
                    // when these are registered.
                    case "touchstart":

                        mTouchStart?.Invoke();

                        break;
                    case "touchend":

                        mTouchEnd?.Invoke();

                        break;
                    case "submitted":

                        mSubmittedAction?.Invoke();

                        break;
                    default:

                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SharedCore.CustomControls.FormExtView.InvokeAction: " + ex.Message);
            }
        }
    }
}
