/*
 * Forwards Android clicks to the HandleOnClick delegate, which must be set before the first click.
 */
using Android.Views;
using System;

namespace TelleLio.AndroidNS.Listeners
{
  public class LocalOnClickListener : Java.Lang.Object, View.IOnClickListener
  {

    public void OnClick(View v)
    {
      HandleOnClick();
    }

    public Action HandleOnClick { get; set; }
  }
}
