/*
 * Checks the app's string sets three ways: the CustomResource lookups return a custom string where
 * one exists, fall back to the Labels or Messages text otherwise, and return null for an unknown
 * key; every public static string of Labels and Messages holds non-blank text; and each key in
 * FormatCallers uses exactly the placeholders {0} to {n-1} for the n arguments listed with it. All
 * checks read static members only, so no app screen or server is needed.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BookItCore.AppLocalization;
using Xunit;

namespace TelleLio.Tests
{
	public class LocalizationTests
	{
		[Fact]
		public void CustomResourcePrefersCustomSetAndFallsBack()
		{
			Assert.Equal("Anyone", CustomResource.TryStringForLabel("appt_anyResource"));
			// The custom "Anyone" must differ from the built-in label, or the first assertion
			// could pass through the fallback alone.
			Assert.NotEqual(Labels.appt_anyResource, CustomResource.TryStringForLabel("appt_anyResource"));
			Assert.Equal("Anyone", CustomResource.TryStringForMessage("appt_anyResource"));
			// class_class and common_pleaseWait have no custom text here, so each lookup must
			// return the set's own value unchanged.
			Assert.Equal(Labels.class_class, CustomResource.TryStringForLabel("class_class"));
			Assert.Equal(Messages.common_pleaseWait, CustomResource.TryStringForMessage("common_pleaseWait"));
			Assert.Null(CustomResource.TryStringForLabel("no_such_key"));
			Assert.Null(CustomResource.TryStringForMessage("no_such_key"));
		}

		[Theory]
		[InlineData(typeof(Labels))]
		[InlineData(typeof(Messages))]
		public void EveryStringPropertyHasText(System.Type pType)
		{
			// Static properties are read with a null target; non-string properties are filtered
			// out before the blank check.
			var props = pType.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)).ToList();
			Assert.NotEmpty(props);
			// The property name is the failure message, so a failing run names the blank key.
			Assert.All(props, p => Assert.False(string.IsNullOrWhiteSpace((string)p.GetValue(null)), p.Name));
		}

		/// <summary>Keys the app passes to string.Format, grouped by the number of arguments it supplies.</summary>
		static readonly (System.Type Set, int Args, string Keys)[] FormatCallers =
		{
			(typeof(Labels), 1, "appt_bookItem appt_desc_reminder_followup appt_desc_reminder_recurring appt_removedAddon appt_reschedule_prompt appt_tipAmount appt_wizard_chooseTimePrompt appt_youTipped appt_yourAppointmentWasTotal common_daysAgo_format common_hoursAgo_format common_itemRequired common_minutesAgo_format common_secondsAgo_format common_spot_fmt common_spots_available_fmt common_spots_fmt common_yes_payWith consult_desc_serviceSuggested form_completed_date form_expired_date menu_hello_userName menu_referralCode menu_referralsCount menu_welcome_userName"),
			(typeof(Messages), 0, "appt_discount_removeCode"),
			(typeof(Messages), 1, "appt_book_paymentPrompt appt_consultOption_prompt appt_consultRequiredPrompt appt_discountApplied appt_discount_appliedCode appt_inAppConsultRequiredPrompt appt_inApp_selectConsultPrompt appt_inStore_selectConsultPrompt appt_pay_paymentPrompt appt_removeAddedSvc_prompt appt_removeTimedAddOn_alert appt_removeTimedAddOn_reselectDateAndTime appt_reschedule_cancellationPeriod_prompt appt_svcHasBeenRemoved appt_tip_before_pay_prompt class_waitlist_leftWaitlistMsg form_complete_thankYou package_purchasePrompt post_purchase_oneTimePrice post_purchase_prompt quote_failedToExtendItems_error substatus_apptCancelledByClientOn svc_addedToFavorites svc_removeFromFavorites"),
			(typeof(Messages), 2, "appt_cancel_cancellationPeriod_prompt appt_paymentRequired_booked appt_paymentRequired_notBooked class_paymentRequired_booked pay_card_added pkg_membership_billiing_info pkg_membership_purchase_confirm svc_prereqReqd_oneOfFollowingReqd_prompt"),
			(typeof(Messages), 3, "appt_review_description appt_tip_prompt"),
			(typeof(Messages), 4, "menu_referralCodeShare"),
			(typeof(Messages), 5, "menu_referralCodeShareGeneric"),
		};

		[Fact]
		public void FormatStringsCarryOnePlaceholderPerArgument()
		{
			foreach (var (set, args, keys) in FormatCallers)
			{
				foreach (var key in keys.Split(' '))
				{
					// GetProperty returns null for a key the set does not have, so a misspelled
					// key in FormatCallers fails here with an exception.
					var value = (string)set.GetProperty(key).GetValue(null);
					// Distinct and OrderBy let a placeholder repeat: "{1} of {0} ({0})" gives 0,1
					// and passes for 2 arguments; "{0} {2}" gives 0,2 and fails because {1} is
					// missing. With 0 arguments the range is empty, so no placeholder is allowed.
					var used = Regex.Matches(value, @"\{(\d+)\}").Select(m => int.Parse(m.Groups[1].Value)).Distinct().OrderBy(i => i);
					Assert.True(used.SequenceEqual(Enumerable.Range(0, args)), key + ": " + value);
					// Formatting with an array of nulls throws FormatException on a stray brace or
					// an index past the argument count.
					string.Format(value, new object[args]);
				}
			}
		}
	}
}
