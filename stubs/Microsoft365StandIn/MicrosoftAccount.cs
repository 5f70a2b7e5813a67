// Plain stand-in for the Microsoft 365 account that OutlookService signs in to, and for the account's contact store. The
// account is a small data file (JSON: {"userName": ..., "contactFolders": [{"id": ..., "displayName": ...}]}) at the path
// given, by default microsoft365.json beside this assembly: signing in succeeds when the file names a user, and the
// contact folders are the ones it lists. No network, no real sign-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft365StandIn
{
    /// <summary>A contact folder of the account.</summary>
    public class ContactFolder
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>The Microsoft 365 account: sign in and out, and the contact folders of the signed-in user.</summary>
    public class MicrosoftAccount
    {
        private readonly string _dataFilePath;

        public MicrosoftAccount(string dataFilePath = null)
        {
            _dataFilePath = dataFilePath ?? Path.Combine(AppContext.BaseDirectory, "microsoft365.json");
        }

        /// <summary>The signed-in user's name, null while nobody is signed in.</summary>
        public string UserName { get; private set; }

        /// <summary>Signs the user of the data file in; false when the file names no user.</summary>
        public Task<bool> SignInAsync()
        {
            UserName = Read()?.UserName;
            return Task.FromResult(!string.IsNullOrEmpty(UserName));
        }

        public Task SignOutAsync()
        {
            UserName = null;
            return Task.CompletedTask;
        }

        /// <summary>The contact folders of the signed-in user.</summary>
        public Task<List<ContactFolder>> GetContactFoldersAsync()
        {
            if (UserName == null)
            {
                throw new InvalidOperationException("Not signed in");
            }

            return Task.FromResult(Read()?.ContactFolders ?? new List<ContactFolder>());
        }

        private AccountData Read() =>
            File.Exists(_dataFilePath) ? JsonConvert.DeserializeObject<AccountData>(File.ReadAllText(_dataFilePath)) : null;

        private class AccountData
        {
            public string UserName { get; set; }
            public List<ContactFolder> ContactFolders { get; set; }
        }
    }
}
