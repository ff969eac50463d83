/*
 * Callbacks an Android appointment screen implements for discounts. They cover redeeming a coupon
 * or clearing coupons, redeeming an appointment from a package or undoing that, showing those
 * changes on a button and label, and showing or applying a promo code. Package redeem and unredeem
 * return a bool result.
 */
using TelleLio.Models.Models;

namespace TelleLio.AndroidNS.Delegates;

public interface IRedeemableAppointmentDelegate
{
    void RedeemCoupon(BIServiceDiscount pDiscount, LoadingButton pButton);
    void UnredeemCoupons(LoadingButton pButton);
    /// <summary>
    /// pSpecificPackage defaults to null when it is omitted.
    /// </summary>
    bool RedeemFromPackage(SharedCore.Domain.APPAppointmentItem pAppt, LoadingButton pButton, ThemeTextView pLabel, bool pShowToast, SharedCore.Domain.APPUserPackages? pSpecificPackage = null);
    bool UnRedeemFromPackage(SharedCore.Domain.APPAppointmentItem pAppt, LoadingButton pButton, ThemeTextView pLabel);
    void ShowRedeemPackageChanges(LoadingButton pButton, ThemeTextView pLabel, SharedCore.Domain.APPAppointmentItem pAppt, bool pAnimate);
    void ShowUnredeemPackageChanges(LoadingButton pButton, ThemeTextView pLabel, SharedCore.Domain.APPAppointmentItem pAppt, bool pAnimate);
    void TogglePromoCode(bool pShow);
    void TryApplyPromoCode(Android.Widget.EditText pTextField, string pCode);
}
