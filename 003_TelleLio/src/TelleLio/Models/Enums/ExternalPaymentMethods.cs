/*
 * Payment method ids as constants, listed out of numeric order: card brands 5 to 8, three
 * company-defined types 10 to 12, ExternalSystem 100, plus PayApp 3 and Cojilio 4. Id 2, Card, is
 * kept but marked Obsolete in favour of the brand ids.
 */
using System;

namespace TelleLio.Models.Enums
{
    public class ExternalPaymentMethods
    {
        public const long Cash = 1;
        public const long Visa = 5;
        public const long Mastercard = 6;
        public const long Debit = 7;
        public const long Amex = 8;
        public const long CompanyExtPaymentType1 = 10;
        public const long CompanyExtPaymentType2 = 11;
        public const long CompanyExtPaymentType3 = 12;
        public const long ExternalSystem = 100;

        public const long PayApp = 3;
        public const long Cojilio = 4;
        [Obsolete("No longer used - please select one of Visa, Mastercard, Debit, Amex for future development.")]
        public const long Card = 2;

    }
}
