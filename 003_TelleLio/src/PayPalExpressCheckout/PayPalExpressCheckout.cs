/*
 * Plain data shapes for a PayPal REST payment exchange. A PayPalMakePaymentData request nests a
 * payer, redirect URLs and transactions, and each transaction holds an amount with its breakdown
 * plus an item list. A PayPalPaymentResponse returns links. Property names are lowercase with
 * underscores, so a serializer using default naming emits the JSON keys exactly as written. None
 * of the types hold logic; whatever fills them decides every value.
 */
using System.Collections.Generic;

namespace PayPalExpressCheckout
{
    public class PayPalAmount
    {
        /// <summary>
        /// Money values are strings, so the caller must format them (for example "10.00") before
        /// serialization; nothing here parses or checks them.
        /// </summary>
        public string total { get; set; }
        public string currency { get; set; }
        public PayPalAmountDetails details { get; set; }
    }

    public class PayPalAmountDetails
    {
        public string subtotal { get; set; }
        public string tax { get; set; }
        public string shipping { get; set; }
    }

    public class PayPalExecutePaymentResult
    {
        /// <summary>
        /// Url, AccessToken and DisplayError are independent strings; nothing here requires one to
        /// be set when another is empty.
        /// </summary>
        public string Url { get; set; }
        public string AccessToken { get; set; }
        public string DisplayError { get; set; }
    }

    public class PayPalGetTokenResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public string app_id { get; set; }
        public string DisplayError { get; set; }
    }

    public class PayPalItem
    {
        public string quantity { get; set; }
        public string name { get; set; }
        public string price { get; set; }
        public string currency { get; set; }
        public string description { get; set; }
        public string tax { get; set; }
    }

    public class PayPalItemList
    {
        public PayPalItem[] items { get; set; }
    }

    public class PayPalMakePaymentData
    {
        public string intent { get; set; }
        public PayPalMakePaymentRedirectUrls redirect_urls { get; set; }
        public PayPalPayer payer { get; set; }
        public PayPalTransaction[] transactions { get; set; }
    }

    public class PayPalMakePaymentRedirectUrls
    {
        public string return_url { get; set; }
        public string cancel_url { get; set; }
    }

    public class PayPalPayer
    {
        public string payment_method { get; set; }
        public PayPalPayerInfo payer_info { get; set; }
    }

    public class PayPalPayerInfo
    {
        public string email { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string payer_id { get; set; }
    }

    public class PayPalPaymentResponse
    {
        public List<PayPalPaymentLinksResponse> links { get; set; }
        public string DisplayError { get; set; }
    }

    public class PayPalPaymentLinksResponse
    {
        public string href { get; set; }
        public string rel { get; set; }
        public string method { get; set; }
    }

    public class PayPalTransaction
    {
        public PayPalAmount amount { get; set; }
        public PayPalItemList item_list { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// Unlike the other types, these names are PascalCase, so with default naming they serialize as
    /// TotalPrice and Currency.
    /// </summary>
    public class ApiPayPalTransactionInfo
    {
        public string TotalPrice { get; set; }

        public string Currency { get; set; }
    }
}
