// A stand-in of Xamarin.Auth (Account, AccountStore): accounts are kept per service in a JSON file.
using System.Text.Json;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>Keeps the accounts in Xamarin.Auth.accounts.json under the user's ApplicationData folder.</summary>
    public class AccountStore
    {
        static readonly object mLock = new object();

        /// <summary>
        /// Accounts go to an unencrypted JSON file in ApplicationData in this stub, unlike
        /// Xamarin.Auth, whose platform stores keep them in the iOS Keychain or an Android
        /// KeyStore.
        /// </summary>
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Xamarin.Auth.accounts.json");

        public static AccountStore Create() => new AccountStore();

        public IEnumerable<Account> FindAccountsForService(string pServiceId)
        {
            lock (mLock)
            {
                return Load().TryGetValue(pServiceId, out var list) ? list : new List<Account>();
            }
        }

        /// <summary>Adds the account, replacing a stored one with the same Username.</summary>
        public void Save(Account pAccount, string pServiceId)
        {
            Change(pServiceId, list => { list.RemoveAll(a => a.Username == pAccount.Username); list.Add(pAccount); });
        }

        public void Delete(Account pAccount, string pServiceId)
        {
            Change(pServiceId, list => list.RemoveAll(a => a.Username == pAccount.Username));
        }

        static void Change(string pServiceId, Action<List<Account>> pChange)
        {
            lock (mLock)
            {
                var all = Load();
                if (!all.TryGetValue(pServiceId, out var list))
                {
                    all[pServiceId] = list = new List<Account>();
                }
                pChange(list);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            }
        }

        static Dictionary<string, List<Account>> Load()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, List<Account>>>(File.ReadAllText(FilePath))
                : new Dictionary<string, List<Account>>();
        }
    }
}
