/*
 * Shows dialogs and toasts on top of an Activity. The Alert and AlertPrompt methods build a
 * platform AlertDialog. The V2 methods build the project's AlertView from a list of
 * AlertButtonOption entries. Each button runs its optional callback. OK and Cancel captions come
 * from AppLocalization.Labels. ToastMessage styles a short toast with colors and a font from
 * BookItApp.Theme, so the theme must already be loaded. Only Alert and ToastMessage catch
 * exceptions; they write them to the console and show nothing further.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Widget;
using Plugin.Connectivity.Abstractions;


namespace TelleLio.AndroidNS
{
    public static class ActivityExtensions
    {
        /// <summary>
        /// Shows a single-button dialog whose button has the localized OK caption. When a callback
        /// is given, it runs on that button's click. If building or showing the dialog throws, the
        /// exception is only written to the console.
        /// </summary>
        public static void Alert(this Activity pActivity, string pTitle, string pBody, Action pCallback = null)
        {
            try
            {
                var alertDlg = new AlertDialog.Builder(pActivity).Create();
                alertDlg.SetTitle(pTitle);
                alertDlg.SetMessage(pBody);

                alertDlg.SetButton(AppLocalization.Labels.common_ok, delegate {

                    if (pCallback != null)
                    {
                        pCallback();
                    }
                });

                alertDlg.Show();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Two-button variant with caller-supplied captions. pOpt1 fills the dialog's first button
        /// slot (SetButton) and pOpt2 fills the second (SetButton2). Each slot runs its own
        /// optional callback, so either callback can be left null.
        /// </summary>
        public static void Alert(this Activity pActivity, string pTitle, string pBody, string pOpt1, string pOpt2, Action pOpt1Callback = null, Action pOpt2Callback = null)
        {
            try
            {
                var alertDlg = new AlertDialog.Builder(pActivity).Create();
                alertDlg.SetTitle(pTitle);
                alertDlg.SetMessage(pBody);

                alertDlg.SetButton(pOpt1, delegate {

                    if (pOpt1Callback != null)
                    {
                        pOpt1Callback();
                    }
                });

                alertDlg.SetButton2(pOpt2, delegate {

                    if (pOpt2Callback != null)
                    {
                        pOpt2Callback();
                    }
                });

                alertDlg.Show();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Confirmation dialog: OK runs the callback and Cancel does nothing. Unlike Alert, there
        /// is no try/catch, so any exception from creating or showing the dialog reaches the
        /// caller.
        /// </summary>
        public static void AlertPrompt(this Activity pActivity, string pTitle, string pBody, Action pCallback = null)
        {
            var alertDlg = new AlertDialog.Builder(pActivity).Create();
            alertDlg.SetTitle(pTitle);
            alertDlg.SetMessage(pBody);

            alertDlg.SetButton(AppLocalization.Labels.common_ok, delegate {
                if (pCallback != null)
                {
                    pCallback();
                }
            });

            // The handler is empty, so pressing Cancel runs no code beyond the dialog's own
            // dismissal.
            alertDlg.SetButton2(AppLocalization.Labels.common_cancelBtn, delegate {

            });

            alertDlg.Show();
        }

        /// <summary>
        /// Same single-OK-button contract as Alert, but rendered with AlertView instead of
        /// AlertDialog. Errors are not caught here.
        /// </summary>
        public static void AlertV2(this Activity pActivity, string pTitle, string pBody, Action pCallback = null)
        {
            var alert = new AlertView(pActivity);
            alert.SetTitle(pTitle);
            alert.SetMessage(pBody);

            List<AlertView.AlertButtonOption> buttons = new List<AlertView.AlertButtonOption>();
            buttons.Add(new AlertView.AlertButtonOption(AppLocalization.Labels.common_ok, AlertView.AlertButtonType.Default, () =>
            {
                if (pCallback != null)
                {
                    pCallback?.Invoke();
                }
            }));

            alert.SetButtons(buttons);
            alert.Show();
        }

        /// <summary>
        /// Overload for styled text: the SpannableStringBuilder goes to SetFormattedMessage so its
        /// spans are kept, where SetMessage would take plain text.
        /// </summary>
        public static void AlertV2(this Activity pActivity, string pTitle, SpannableStringBuilder pBody, Action pCallback = null)
        {
            var alert = new AlertView(pActivity);
            alert.SetTitle(pTitle);
            alert.SetFormattedMessage(pBody);

            List<AlertView.AlertButtonOption> buttons = new List<AlertView.AlertButtonOption>();
            buttons.Add(new AlertView.AlertButtonOption(AppLocalization.Labels.common_ok, AlertView.AlertButtonType.Default, () =>
            {
                if (pCallback != null)
                {
                    pCallback?.Invoke();
                }
            }));

            alert.SetButtons(buttons);
            alert.Show();
        }

        public static void AlertV2(this Activity pActivity, string pTitle, string pBody, string pOpt1, string pOpt2, Action pOpt1Callback = null, Action pOpt2Callback = null)
        {
            var alert = new AlertView(pActivity);
            alert.SetTitle(pTitle);
            alert.SetMessage(pBody);

            List<AlertView.AlertButtonOption> buttons = new List<AlertView.AlertButtonOption>();
            buttons.Add(new AlertView.AlertButtonOption(pOpt1, AlertView.AlertButtonType.Default, () =>
            {
                if (pOpt1Callback != null)
                {
                    pOpt1Callback?.Invoke();
                }
            }));

            buttons.Add(new AlertView.AlertButtonOption(pOpt2, AlertView.AlertButtonType.Default, () =>
            {
                if (pOpt2Callback != null)
                {
                    pOpt2Callback?.Invoke();
                }
            }));

            alert.SetButtons(buttons);
            alert.Show();
        }

        /// <summary>
        /// The Cancel option is added before OK, the reverse of the order in AlertPrompt. The
        /// Cancel action is empty.
        /// </summary>
        public static void AlertPromptV2(this Activity pActivity, string pTitle, string pBody, Action pCallback = null)
        {
            var alert = new AlertView(pActivity);
            alert.SetTitle(pTitle);
            alert.SetMessage(pBody);

            List<AlertView.AlertButtonOption> buttons = new List<AlertView.AlertButtonOption>();
            buttons.Add(new AlertView.AlertButtonOption(AppLocalization.Labels.common_cancelBtn, AlertView.AlertButtonType.Default, () =>
            {

            }));

            buttons.Add(new AlertView.AlertButtonOption(AppLocalization.Labels.common_ok, AlertView.AlertButtonType.Default, () =>
            {
                if (pCallback != null)
                {
                    pCallback?.Invoke();
                }
            }));

            alert.SetButtons(buttons);
            alert.Show();
        }

        /// <summary>
        /// Shows a toast whose background color follows pStatus. Text toasts may have no View, and
        /// then the toast appears with the platform's default look.
        /// </summary>
        public static void ToastMessage(this Activity pActivity, string pMessage, ToastMessageStatus pStatus = ToastMessageStatus.Default, ToastLength pDuration = ToastLength.Short)
        {
            try
            {
                var toast = Toast.MakeText(pActivity, pMessage, pDuration);
                var backgroundColor = BookItApp.Theme.BGDefault;
                // A status not listed here keeps the BGDefault color set above, so Default and any
                // unknown value give the same background.
                switch (pStatus)
                {
                    case ToastMessageStatus.Warning:
                        backgroundColor = BookItApp.Theme.BGWarning;
                        break;

                    case ToastMessageStatus.Success:
                        backgroundColor = BookItApp.Theme.BGSuccess;
                        break;

                    case ToastMessageStatus.Error:
                        backgroundColor = BookItApp.Theme.BGError;
                        break;

                    case ToastMessageStatus.Info:
                        backgroundColor = BookItApp.Theme.BGInfo;
                        break;

                    case ToastMessageStatus.Default:
                        backgroundColor = BookItApp.Theme.BGDefault;
                        break;
                }


                // A plain rectangle filled with the chosen color. It replaces the toast's own
                // background, so the toast loses its default shape.
                var toastBackground = new Android.Graphics.Drawables.GradientDrawable();
                toastBackground.SetColor((int)backgroundColor);
                toastBackground.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);

                // Set the background of the Toast to the custome background
                var toastView = toast.View;
                // Toast.View can be null, for example for text toasts on newer Android versions.
                // In that case the toast is shown unstyled.
                if (toastView != null)
                {
                    toastView.Background = toastBackground;

                    var toastText = (TextView)toastView.FindViewById(Android.Resource.Id.Message);
                    toastText.SetTypeface(BookItApp.Theme.SubtitleFont, Android.Graphics.TypefaceStyle.Normal);
                    // TextFontSize is treated as dp. It is converted to pixels and applied in Px
                    // units, so the text keeps the same physical size across screen densities.
                    toastText.SetTextSize(Android.Util.ComplexUnitType.Px, TelleLio.AndroidNS.Helpers.StaticHelper.ConvertDpToPixels(BookItApp.Theme.TextFontSize, pActivity));

                    toastText.SetTextColor(Android.Graphics.Color.White);

                    // Pins the toast to the top center, 40 px below the top edge. Padding of 50 px
                    // left and right and 30 px top and bottom keeps the text off the colored edge.
                    toast.SetGravity(Android.Views.GravityFlags.CenterHorizontal | Android.Views.GravityFlags.Top, 0, 40);
                    toastView.SetPadding(50, 30, 50, 30);
                }
                toast.Show();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public static void ViewUrl(this Activity pActivity, Android.Net.Uri pUri)
        {
            
        }
    }
}
