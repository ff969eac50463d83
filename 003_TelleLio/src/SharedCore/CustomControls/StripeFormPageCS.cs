/*
 * Page whose content is a StripeFormView loaded with Stripe.html and padded 16 units top and
 * bottom. Its three write-only properties hand the token, show-error and remove-error callbacks to
 * the view's register methods, which store them for InvokeAction.
 */
using TelleLio.Models.Models;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace SharedCore.CustomControls
{
    public class StripeFormPageCS : ContentPage
    {
        public StripeFormView stripeFormView;

        public Func<string, string, string, BIAddress, bool, System.Threading.Tasks.Task> GetToken
        {
            set { stripeFormView.RegisterGetTokenAction(value); }
        }

        public Action<string> ShowError
        {
            set { stripeFormView.RegisterShowErrorAction(value); }
        }

        public Action RemoveError
        {
            set { stripeFormView.RegisterRemoveErrorAction(value); }
        }

        public StripeFormPageCS()
        {
            stripeFormView = new StripeFormView { Uri = "Stripe.html" };
            Padding = new Thickness(0, 16, 0, 16);
            Content = stripeFormView;
        }
    }
}
