/*
 * Stores and reads login credentials for one app in the Xamarin.Auth AccountStore, under a service
 * ID made of a fixed prefix, an underscore and the app bundle id. Each saved Account has a
 * Username of the user name, "_" and the company id, plus string properties that the Account
 * constructor copies into typed properties. SaveCredentials first deletes all saved accounts
 * (Branded) or marks them logged out (other app types), then creates or updates one record with
 * LoggedIn set to "true". GetCurrentLoggedAccountForService and IsLoggedIn pick the first account
 * whose LoggedIn flag is true or missing. The instance methods work through the lazily created
 * AccountStoreInstance and depend on mServiceID, which only the bundle id constructor sets.
 */
using SharedCore.Domain;
using Xamarin.Auth;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace SharedCore.AuthServices
{
    public class LocalAuth
    {
        /// <summary>
        /// Creates the store on the first read and returns the same instance on every later read,
        /// so all instance methods share one store.
        /// </summary>
        public AccountStore AccountStoreInstance
        {
            get
            {
                if (_AccountStoreInstance == null)
                {
                    _AccountStoreInstance = AccountStore.Create();
                    return _AccountStoreInstance;
                }
                else
                {
                    return _AccountStoreInstance;
                }
            }

        }
        private AccountStore _AccountStoreInstance;
        /// <summary>
        /// Stays empty for an instance built directly from an Account, so store lookups from such
        /// an instance use the service ID "".
        /// </summary>
        private string mServiceID = "";

        private static string mServicePrefix = "Lannenix";
        /// <summary>
        /// Private, so callers can only build instances through the bundle id or Account
        /// constructors.
        /// </summary>
        private LocalAuth()
        {

        }

        /// <summary>
        /// Returns the full prefixed ID, for example "Lannenix_abc" for bundle id "abc", or "" when
        /// the Account constructor built the instance.
        /// </summary>
        public string GetServiceID()
        {
            return mServiceID;
        }

        /// <summary>
        /// Loads the logged-in account for "Lannenix_&lt;bundle id&gt;" through the Account
        /// constructor, then sets mServiceID. The service ID is only set after that constructor has
        /// run.
        /// </summary>
        public LocalAuth(string pAppBundleId) : this(GetCurrentLoggedAccountForService(mServicePrefix + "_" + pAppBundleId))
        {
            mServiceID = mServicePrefix + "_" + pAppBundleId;
        }

        /// <summary>
        /// Static, so it opens its own AccountStore and cannot use the cached instance. Returns
        /// null when the store finds nothing or no account qualifies.
        /// </summary>
        public static Account GetCurrentLoggedAccountForService(string pServiceId)
        {
            var all = AccountStore.Create().FindAccountsForService(pServiceId);
            if (all != null)
            {
                // An account without a LoggedIn key counts as logged in. Convert.ToBoolean accepts
                // "true" and "false" in any letter case and throws FormatException for any other
                // text. Among qualifying accounts, the first in store order wins.
                return all.Where(x => x.Properties.ContainsKey("LoggedIn") ? Convert.ToBoolean(x.Properties["LoggedIn"]) : true).FirstOrDefault();
            }
            else
            {
                return null;
            }

        }
        /// <summary>
        /// A null account leaves every property at its default. Password, DeviceWidth, DeviceType
        /// and Token are read with the indexer, so an account missing any of them throws
        /// KeyNotFoundException. UserName, CompanyName and the numeric ids are optional.
        /// </summary>
        public LocalAuth(Account pAccount)
        {

            if (pAccount != null)
            {
                if (pAccount.Properties.ContainsKey("UserName"))
                {
                    UserName = pAccount.Properties["UserName"];
                }
                ClearPassword = pAccount.Properties["Password"];

                // The store keeps the entered password under "Password". This property holds its
                // SHA-256 hex digest, and ClearPassword keeps the raw text.
                Password = HashPassword(pAccount.Properties["Password"]);
                DeviceWidth = pAccount.Properties["DeviceWidth"];
                DeviceType = pAccount.Properties["DeviceType"];
                Token = pAccount.Properties["Token"];
                if (pAccount.Properties.ContainsKey("CompanyName"))
                {
                    CompanyName = pAccount.Properties["CompanyName"];
                }
                // TryParse writes 0 when parsing fails, so a missing or non-numeric CompanyId
                // gives 0. The same holds for UserId, RoleId and LoginMethod below.
                long compId = 0;
                if (pAccount.Properties.ContainsKey("CompanyId"))
                {
                    long.TryParse(pAccount.Properties["CompanyId"], out compId);
                }
                CompanyId = compId;
                // In a Branded app the app id is the company id, for example company 12 gives
                // AppId 12; in any other app type it is 0.
                AppId = (SharedConfig.AppType == AppType.Branded ? compId : 0);
                long userId = 0;
                if (pAccount.Properties.ContainsKey("UserId"))
                {
                    long.TryParse(pAccount.Properties["UserId"], out userId);
                }
                UserId = userId;


                long roleId = 0;
                if (pAccount.Properties.ContainsKey("RoleId"))
                {
                    long.TryParse(pAccount.Properties["RoleId"], out roleId);
                }
                RoleId = roleId;

                int loginMethod = 0;
                if (pAccount.Properties.ContainsKey("LoginMethod"))
                {
                    int.TryParse(pAccount.Properties["LoginMethod"], out loginMethod);
                }
                LoginMethod = loginMethod;
            }
        }

        public string UserName { get; set; }
        /// <summary>
        /// A 64-character lowercase hex SHA-256 of ClearPassword, or "" when that is blank.
        /// </summary>
        public string Password { get; set; }
        public string ClearPassword { get; set; }
        public string DeviceWidth { get; set; }
        public int LoginMethod { get; set; }
        public string DeviceType { get; set; }
        public long CompanyId { get; set; }

        public string CompanyName { get; set; }

        public long AppId { get; set; }

        public long UserId { get; set; }
        public long RoleId { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input with SHA-256. BitConverter writes the 32 bytes as
        /// "AB-CD-..." and the dashes are removed and the text lowercased, which gives 64 hex
        /// characters. A null, empty or whitespace input returns "" without hashing.
        /// </summary>
        public static string HashPassword(string pPassword)
        {
            string hashedPassword = string.Empty;

            if (!string.IsNullOrWhiteSpace(pPassword))
            {

                SHA256Managed crypt = new SHA256Managed();
                hashedPassword = BitConverter.ToString(crypt.ComputeHash(Encoding.UTF8.GetBytes(pPassword), 0, Encoding.UTF8.GetByteCount(pPassword))).Replace("-", "").ToLower();

            }

            return hashedPassword;
        }

        /// <summary>
        /// Finds the record whose Username is user name plus "_" plus company id, for example
        /// "ann_12" for user "ann" in company 12. It saves the new clear password to the store,
        /// then refreshes ClearPassword and Password in memory. When no record matches, nothing
        /// changes.
        /// </summary>
        public void UpdatePassword(long pCompanyId, string pUserName, string pPassword)
        {
            var itemToCheck = AccountStoreInstance.FindAccountsForService(mServiceID).Where(x => x.Username == pUserName + "_" + pCompanyId.ToString()).FirstOrDefault(); ;
            if (itemToCheck != null)
            {
                itemToCheck.Properties["Password"] = pPassword;

                AccountStoreInstance.Save(itemToCheck, mServiceID);

                ClearPassword = pPassword;
                Password = HashPassword(pPassword);
            }

        }

        /// <summary>
        /// Uses the same "user_company" lookup as UpdatePassword. Writes the token both to the
        /// stored record and to the Token property, and does nothing when no record matches.
        /// </summary>
        public void UpdateToken(long pCompanyId, string pUserName, string pToken)
        {
            var itemToCheck = AccountStoreInstance.FindAccountsForService(mServiceID).Where(x => x.Username == pUserName + "_" + pCompanyId.ToString()).FirstOrDefault(); ;
            if (itemToCheck != null)
            {
                itemToCheck.Properties["Token"] = pToken;

                AccountStoreInstance.Save(itemToCheck, mServiceID);

                Token = pToken;
            }

        }
        /// <param name="pUserName">UserName </param>
        /// <param name="pPassword">Password the user entered</param>
        /// <param name="pCompanyId">Company Id</param>
        /// <param name="pDeviceId">Device Id</param>
        /// <param name="pDeviceWidth">Device Width of the phone</param>
        /// <param name="pDeviceType">Device Type</param>
        /// <param name="pLoginMethod">Login method</param>
        public void SaveCredentials(string pUserName, string pPassword, long pCompanyId, string pDeviceId, int pDeviceWidth, string pDeviceType, APPUser pUser, int pLoginMethod, string pCompanyName = "")
        {
            GetAllSavedAccounts();

            // In a Branded app every saved account is deleted, so only the one saved below
            // remains. Otherwise earlier accounts are kept but marked logged out, so the new one
            // is the only logged-in account.
            if (SharedConfig.AppType == AppType.Branded)
            {
                DeleteCredentials();
            }
            else
            {
                LogOutAllAccounts();
            }
            if (string.IsNullOrWhiteSpace(pDeviceId))
            {
                pDeviceId = " ";
            }

            // A blank user name or password saves nothing, but the delete or logout above has
            // already run, which leaves no logged-in account.
            if (!string.IsNullOrWhiteSpace(pUserName) && !string.IsNullOrWhiteSpace(pPassword))
            {
                // A matching record is updated in place, and a record under a different company id
                // for the same user is a separate account.
                var itemToCheck = AccountStoreInstance.FindAccountsForService(mServiceID).Where(x => x.Username == pUserName + "_" + pCompanyId.ToString()).FirstOrDefault();

                // Each key is overwritten when present and added when absent, so older records
                // without some keys gain them. pUser and its AuthToken must not be null because
                // their values are converted with ToString, and pCompanyName defaults to "".
                if (itemToCheck != null)
                {
                    if (itemToCheck.Properties.ContainsKey("UserName"))
                    {
                        itemToCheck.Properties["UserName"] = pUserName;
                    }
                    else
                    {
                        itemToCheck.Properties.Add("UserName", pUserName);
                    }

                    itemToCheck.Properties["LoggedIn"] = "true";

                    itemToCheck.Properties["Password"] = pPassword;
                    if (itemToCheck.Properties.ContainsKey("LoginMethod"))
                    {
                        itemToCheck.Properties["LoginMethod"] = pLoginMethod.ToString();
                    }
                    else
                    {
                        itemToCheck.Properties.Add("LoginMethod", pLoginMethod.ToString());
                    }
                    if (itemToCheck.Properties.ContainsKey("CompanyId"))
                    {
                        itemToCheck.Properties["CompanyId"] = pCompanyId.ToString();
                    }
                    else
                    {
                        itemToCheck.Properties.Add("CompanyId", pCompanyId.ToString());
                    }
                    if (itemToCheck.Properties.ContainsKey("CompanyName"))
                    {
                        itemToCheck.Properties["CompanyName"] = pCompanyName.ToString();
                    }
                    else
                    {
                        itemToCheck.Properties.Add("CompanyName", pCompanyName.ToString());
                    }
                    if (itemToCheck.Properties.ContainsKey("UserId"))
                    {
                        itemToCheck.Properties["UserId"] = pUser.UserId.ToString();
                    }
                    else
                    {
                        itemToCheck.Properties.Add("UserId", pUser.UserId.ToString());
                    }
                    if (itemToCheck.Properties.ContainsKey("RoleId"))
                    {
                        itemToCheck.Properties["RoleId"] = pUser.RoleId.ToString();
                    }
                    else
                    {
                        itemToCheck.Properties.Add("RoleId", pUser.RoleId.ToString());
                    }
                    if (itemToCheck.Properties.ContainsKey("DeviceWidth"))
                    {
                        itemToCheck.Properties["DeviceWidth"] = pDeviceWidth.ToString();
                    }
                    else
                    {
                        itemToCheck.Properties.Add("DeviceWidth", pDeviceWidth.ToString());
                    }
                    if (itemToCheck.Properties.ContainsKey("DeviceType"))
                    {
                        itemToCheck.Properties["DeviceType"] = pDeviceType.ToString();
                    }
                    else
                    {
                        itemToCheck.Properties.Add("DeviceType", pDeviceType.ToString());
                    }
                    if (itemToCheck.Properties.ContainsKey("Token"))
                    {
                        itemToCheck.Properties["Token"] = pUser.AuthToken.ToString();
                    }
                    else
                    {
                        itemToCheck.Properties.Add("Token", pUser.AuthToken.ToString());
                    }
                    AccountStoreInstance.Save(itemToCheck, mServiceID);

                    
                }
                else
                {
                    // A new record gets every key the Account constructor reads, including the
                    // required Password, DeviceWidth, DeviceType and Token.
                    var newItemToSave = new Account
                    {
                        Username = pUserName + "_" + pCompanyId.ToString()

                    };
                    newItemToSave.Properties.Add("UserName", pUserName);
                    newItemToSave.Properties.Add("LoggedIn", "true");
                    newItemToSave.Properties.Add("LoginMethod", pLoginMethod.ToString());
                    newItemToSave.Properties.Add("Password", pPassword);
                    newItemToSave.Properties.Add("DeviceWidth", pDeviceWidth.ToString());
                    newItemToSave.Properties.Add("DeviceType", pDeviceType.ToString());

                    newItemToSave.Properties.Add("CompanyId", pCompanyId.ToString());
                    newItemToSave.Properties.Add("CompanyName", pCompanyName.ToString());
                    newItemToSave.Properties.Add("UserId", pUser.UserId.ToString());
                    newItemToSave.Properties.Add("RoleId", pUser.RoleId.ToString());
                    newItemToSave.Properties.Add("Token", pUser.AuthToken.ToString());

                    AccountStoreInstance.Save(newItemToSave, mServiceID);

                }

            }
        }

        /// <summary>
        /// Returns a new list copy of the accounts, or an empty list when the store returns null.
        /// </summary>
        public List<Account> GetAllSavedAccounts()
        {
            var retVal = AccountStoreInstance.FindAccountsForService(mServiceID);

            if (retVal != null)
            {
                return retVal.ToList();
            }
            else
            {
                return new List<Account>();
            }
        }


        /// <summary>
        /// Removes every account saved under this service ID and does nothing when the store
        /// returns null.
        /// </summary>
        public void DeleteCredentials()
        {
            var itemToCheck = AccountStoreInstance.FindAccountsForService(mServiceID);
            if (itemToCheck != null)
            {
                foreach (var ac in itemToCheck)
                {
                    AccountStoreInstance.Delete(ac, mServiceID);
                }

            }
        }

        /// <summary>
        /// Keeps the first account in store order and deletes each later one through both the
        /// cached store and a newly created one. A failed delete is swallowed, so the loop goes on
        /// to the next account.
        /// </summary>
        public void DeleteCredentialsExceptMain()
        {
            var itemToCheck = AccountStoreInstance.FindAccountsForService(mServiceID);
            if (itemToCheck != null)
            {
                int count = 0;
                foreach (var ac in itemToCheck)
                {
                    if (count > 0)
                    {
                        try
                        {
                            AccountStoreInstance.Delete(ac, mServiceID);

                            AccountStore.Create().Delete(ac, mServiceID);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    count++;
                }

            }
        }


        /// <summary>
        /// Sets LoggedIn to "false" on each account and saves it. ToList takes a snapshot before
        /// saving begins, and any exception is printed and stops the remaining updates.
        /// </summary>
        public void LogOutAllAccounts()
        {

            try
            {
                var accounts = AccountStoreInstance.FindAccountsForService(mServiceID).ToList();
                foreach (var ac in accounts)
                {
                    ac.Properties["LoggedIn"] = "false";
                    AccountStoreInstance.Save(ac, mServiceID);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }

        public int NumberOfAccountsSaved()
        {
            return AccountStoreInstance.FindAccountsForService(mServiceID).ToList().Count;
        }



        /// <summary>
        /// Logs out every account, then marks only the first account in store order as logged in.
        /// With no saved accounts, all are left logged out.
        /// </summary>
        public void SwitchAccountsToFirst()
        {
            LogOutAllAccounts();
            var accounts = AccountStoreInstance.FindAccountsForService(mServiceID).ToList();

            if (accounts.Count > 0)
            {
                var firstitem = accounts.First();

                firstitem.Properties["LoggedIn"] = "true";

                AccountStoreInstance.Save(firstitem, mServiceID);
            }
        }

        /// <summary>
        /// Deletes only the "user_company" record when one exists, then writes the remaining
        /// account count to the console.
        /// </summary>
        public void DeleteCredentials(long pCompanyId, string pUserName)
        {

            var itemToCheck = AccountStoreInstance.FindAccountsForService(mServiceID).Where(x => x.Username == pUserName + "_" + pCompanyId.ToString()).FirstOrDefault();

            if (itemToCheck != null)
            {
                AccountStoreInstance.Delete(itemToCheck, mServiceID);
            }

            Console.Write(GetAllSavedAccounts().Count);
        }

        /// <summary>
        /// Uses the same rule as GetCurrentLoggedAccountForService: true when any account has
        /// LoggedIn true or has no LoggedIn key.
        /// </summary>
        public bool IsLoggedIn()
        {
            bool retVal = false;
            var accounts = AccountStoreInstance.FindAccountsForService(mServiceID);

            var loggedInAccount = accounts.Where(x => x.Properties.ContainsKey("LoggedIn") ? Convert.ToBoolean(x.Properties["LoggedIn"]) : true).FirstOrDefault();

            if (loggedInAccount != null)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// True when a record for "user_company" exists at all; its LoggedIn flag is not checked.
        /// </summary>
        public bool IsLoggedIn(long pCompanyId, string pUserName)
        {
            bool retVal = false;
            var accounts = AccountStoreInstance.FindAccountsForService(mServiceID);

            var custLoggedInAccount = accounts.Where(x => x.Username == pUserName + "_" + pCompanyId.ToString()).FirstOrDefault();

            if (custLoggedInAccount != null)
            {
                retVal = true;
            }

            return retVal;
        }

    }
}
