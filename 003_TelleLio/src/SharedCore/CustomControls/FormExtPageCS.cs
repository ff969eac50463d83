/*
 * Hosts a FormExtView as the whole page content, with 16 units of padding above and below. Its
 * write-only properties pass each callback straight to the view's matching register method. The
 * view is created in the constructor, so callbacks can be assigned any time after construction,
 * and SetUri changes the view's Uri later.
 */
using Newtonsoft.Json;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace SharedCore.CustomControls
{
    public class FormExtPageCS : ContentPage
    {
        public FormExtView mFormView;
        public string mFormURL;
        public long Index { get; set; }

        public Action<int> Resize
        {
            set { mFormView.RegisterResizeAction(value); }
        }

        public Action<bool> Validation
        {
            set { mFormView.RegisterValidationAction(value); }
        }

        public Action TouchStart
        {
            set { mFormView.RegisterTouchStartAction(value); }
        }

        public Action TouchEnd
        {
            set { mFormView.RegisterTouchEndAction(value); }
        }

        public Action Submitted
        {
            set { mFormView.RegisterSubmittedAction(value); }
        }

        public FormExtPageCS()
        {
            mFormView = new FormExtView() { Uri = mFormURL };
            Padding = new Thickness(0, 16, 0, 16);
            Content = mFormView;
        }

        public void SetUri(string pUri)
        {
            mFormView.Uri = pUri;
        }
    }
}
