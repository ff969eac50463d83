/*
 * Base for request models sent on behalf of a user; it adds UserName, Password, CompanyId and an
 * OTP flag to the application id, language and signature fields. Validate checks the shared
 * fields. GetDictionary draws a fresh nonce and returns AppId, Nonce and UserName.
 * GenerateSigningString turns those entries plus the API key into the uppercase SHA-256 value
 * stored in Sign. Password, CompanyId and Lang are not among the signed entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System;

namespace TelleLio.Models.RequestModels
{
    public abstract class BaseRequestModel
    {
        #region Constants
        private const int _DEFAULT_NONCE = 32;
        #endregion

        #region Private Members
        private Random random = new Random();
        private RNGCryptoServiceProvider crypt = new RNGCryptoServiceProvider();

        private string _GET_FORMAT = "{0}={1}&"; // e.g. customer=5&

        private List<string> ValidationErrors;
        #endregion

        #region Public Members
        public string Nonce { get; set; }
        public string Sign { get; set; }
        public long AppId { get; set; }
        public string Lang { get; set; }

        public string UserName { get; set; }
        public string Password { get; set; }
        public long CompanyId { get; set; }
	    public bool OTP { get; set; }
        #endregion

        #region Constructors
        public BaseRequestModel()
        {
            ValidationErrors = new List<string>();
            Lang = "en-CA";
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Add Validation Error
        /// </summary>
        /// <param name="pErr"></param>
        protected void AddValidationError(string pErr)
        {
            ValidationErrors.Add(pErr);
        }

        /// <summary>
        /// Validate
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            bool returnValue = true;
            // Every check runs even after one fails, so all problems are reported together.
            // Messages are appended to the list and nothing here clears it, so a second call adds
            // them again.
            if (String.IsNullOrWhiteSpace(Lang))
            {
                returnValue = false;
                ValidationErrors.Add("Language is required.");
            }
            // AppId and CompanyId default to 0, so an unset id fails these checks.
            if (AppId <= 0)
            {
                returnValue = false;
                ValidationErrors.Add("Application ID is required.");
            }
            if (CompanyId <= 0)
            {
                returnValue = false;
                ValidationErrors.Add("Company ID is required.");
            }
            return returnValue;
        }

        public abstract void BuildSigningString(string pApiKey);

        protected Dictionary<string, string> GetDictionary()
        {
            // UserName is added as-is. When it is null or blank, GenerateSigningString skips it
            // and the signed string holds only AppId and Nonce.
            Nonce = GenerateNonce();
            return new Dictionary<string, string>
            {
                { "AppId", AppId.ToString() },
                { "Nonce", Nonce },
                { "UserName", UserName}
            };

        }

        protected void GenerateSigningString(string pApiKey, Dictionary<string, string> pValues)
        {
            // Example: AppId=3, Nonce=N, UserName=ann and key K give
            // "AppId=3&Nonce=N&UserName=ann&apiKey=K" before hashing. Keys are sorted with the
            // default string comparer, and apiKey is appended last.
            Dictionary<string, string> orderByKeys = pValues.OrderBy(key => key.Key).ToDictionary(keyItem => keyItem.Key, valueItem => valueItem.Value);


            StringBuilder sb = new StringBuilder();
            foreach (string key in orderByKeys.Keys)
            {
                if (!String.IsNullOrWhiteSpace(orderByKeys[key]))
                {
                    sb.Append(String.Format(_GET_FORMAT, key, orderByKeys[key]));
                }
            }
            sb.Append("apiKey=");
            sb.Append(pApiKey);

            Sign = GenerateHash(sb.ToString());


        }

        /// <summary>
        /// Generate Hash using SHA256
        /// </summary>
        /// <param name="pInput"></param>
        /// <returns></returns>
        private string GenerateHash(string pInput)
        {
            StringBuilder sb = new StringBuilder();
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(pInput));

                // Convert byte array to a string   
                for (int i = 0; i < bytes.Length; i++)
                {
                    sb.Append(bytes[i].ToString("x2"));
                }
            }
            return sb.ToString().ToUpper();
        }

        protected string GenerateNonce()
        {
            return GenerateNonce(_DEFAULT_NONCE);
        }

        protected string GenerateNonce(int pLength)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstuvwxyz";
            // Characters come from the 62-symbol alphabet via the cryptographic
            // RandomNumberGenerator; the default length is 32.
            return new string(Enumerable.Repeat(chars, pLength)
              .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
        }

        public List<string> GetErrors()
        {
            // Returns the live list, so changes made by the caller show up in later calls.
            return ValidationErrors;
        }
        #endregion
    }
}
