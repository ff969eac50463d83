/*
 * Base for request models sent without user credentials; it carries an application id, a language
 * and a signature. A subclass's BuildSigningString is expected to call GetDictionary, which draws
 * a fresh 32-character nonce, and pass the result to GenerateSigningString. That method sorts the
 * entries, joins the non-blank ones as key=value& pairs, appends the API key and stores the
 * uppercase SHA-256 hex digest in Sign. Nonce and Sign only agree after that sequence runs, and
 * each run replaces both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TelleLio.Models.RequestModels
{
    public abstract class BaseNoAuthRequestModel
    {
        #region Constants
        private const int _DEFAULT_NONCE = 32;
        #endregion

        #region Private Members
        private Random random = new Random();
        private RNGCryptoServiceProvider crypt = new RNGCryptoServiceProvider();
        private string _GET_FORMAT = "{0}={1}&"; // e.g. customer=5& (queryString)
        private List<string> ValidationErrors;
        #endregion

        #region Public Members
        public string Nonce { get; set; }

        public string Sign { get; set; }
        public long AppId { get; set; }
        public string Lang { get; set; }
        #endregion

        #region Constructors
        public BaseNoAuthRequestModel()
        {
            ValidationErrors = new List<string>();
            // Lang defaults to en-CA, so it is non-empty unless a caller clears it.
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

            return returnValue;
        }

        public abstract void BuildSigningString(string pApiKey);

        protected Dictionary<string, string> GetDictionary()
        {
            // Each call replaces Nonce; Sign matches only the nonce from the dictionary last
            // passed to GenerateSigningString.
            Nonce = GenerateNonce();
            return new Dictionary<string, string>
            {
                { "AppId", AppId.ToString() },
                { "Nonce", Nonce }
            };

        }

        protected void GenerateSigningString(string pApiKey, Dictionary<string, string> pValues)
        {
            // Example: AppId=7, Nonce=N and key K give "AppId=7&Nonce=N&apiKey=K". Entries with
            // null, empty or whitespace values are left out, and apiKey always comes last,
            // wherever its name would sort.
            Dictionary<string, string> orderByKeys = pValues.OrderBy(key => key.Key).ToDictionary(keyItem => keyItem.Key, valueItem => valueItem.Value);


            StringBuilder sb = new StringBuilder();
            foreach (string key in orderByKeys.Keys)
            {
                if (!string.IsNullOrWhiteSpace(orderByKeys[key]))
                {
                    sb.Append(string.Format(_GET_FORMAT, key, orderByKeys[key]));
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
            // The result is 64 uppercase hex characters, two per byte of the 32-byte digest.
            return sb.ToString().ToUpper();
        }

        protected string GenerateNonce()
        {
            return GenerateNonce(_DEFAULT_NONCE);
        }

        protected string GenerateNonce(int pLength)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstuvwxyz";
            // Each character is drawn on its own from the 62-symbol alphabet using the
            // cryptographic RandomNumberGenerator. A length of 0 gives an empty string, and a
            // negative length makes Enumerable.Repeat throw.
            return new string(Enumerable.Repeat(chars, pLength)
              .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
        }

        public List<string> GetErrors()
        {
            return ValidationErrors;
        }
        #endregion
    }
}
