/*
 * Wraps the generated users REST client to read and update users, change the password, upload or
 * remove avatars, and build the current user's display phone numbers by joining number assignments
 * with details from a separate phone numbers service. Every public call except the two name
 * getters runs inside the base class's ExecuteApiRequestAsync, and most return null or an empty
 * list while Api is null. The current user is cached in _userMe: GetOwnUserAsync fills it,
 * connecting fills it and disconnecting clears it. The display-number and name methods read the
 * cache first and fetch only when it is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using IO.Swagger.Model;
using Splat;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Utils;

namespace CYTEREN.Domain.Services.Rest
{
    using User = IO.Swagger.Model.User;

    public class RestUsersService : RestService<IO.Swagger.Api.UsersApi>, IRestUsersService
    {
        /// <summary>
        /// May stay null from the constructor; PhoneNumbersService resolves it on first use.
        /// </summary>
        private IRestPhoneNumbersService _restPhoneNumbersService;

        public RestUsersService(IRestLoginService restLoginService = null, IEventService eventService = null, IRestPhoneNumbersService restPhoneNumbersService = null) : base(restLoginService, eventService)
        {
            _restPhoneNumbersService = restPhoneNumbersService;
        }

        /// <summary>
        /// Resolves the service from the Splat locator on first access and stores it. If the
        /// locator returns null, the field stays null and the lookup is tried again on the next
        /// access.
        /// </summary>
        private IRestPhoneNumbersService PhoneNumbersService => _restPhoneNumbersService ?? (_restPhoneNumbersService = Locator.Current.GetService<IRestPhoneNumbersService>());

        /// <summary>
        /// Blocks until the current user is fetched, so _userMe is filled before later lookups need
        /// it.
        /// </summary>
        protected override void OnRestApiConnected()
        {
            GetOwnUserAsync().Await();
        }

        protected override void OnRestApiDisconnected()
        {
            // Clearing the cache keeps later name and number lookups from returning the previous
            // session's user.
            _userMe = null;
        }

        public async Task<bool> SaveUserAsync(User user, SecureString password, string avatarFilePath, bool deleteAvatar)
        {
            return await ExecuteApiRequestAsync(async () =>
            {
                if (Api == null)
                {
                    return false;
                }
                // The user record is sent before the avatar change, so a failed avatar step
                // happens after the user update has already been sent.
                await Api?.PutUserAsync(user.Id, user);
                // A non-empty avatar path takes precedence, so deleteAvatar is only honoured when
                // no path is given.
                if (!string.IsNullOrEmpty(avatarFilePath))
                {
                    // The whole image file is read into memory and uploaded as a byte array.
                    var avatarFile = File.ReadAllBytes(avatarFilePath);
                    await Api?.PutAvatarAsync(avatarFile, user.Id);
                }
                else if (deleteAvatar)
                {
                    await Api?.DeleteAvatarAsync(user.Id);
                }
                return true;
            });
        }

        public async Task<bool> ChangePasswordAsync(SecureString newPassword)
        {
            return await ExecuteApiRequestAsync(async () =>
            {
                try
                {
                    // Fetches the user from the server instead of the cache, so the PUT sends
                    // current server data with only the password replaced (also refreshing
                    // _userMe).
                    var user = await GetOwnUserAsync();
                    // The SecureString is converted to a plain string because the generated model
                    // carries the password as text.
                    user.Password = PasswordEncryption.StringFromSecureString(newPassword);
                    await Api?.PutUserAsync(user.Id, user);
                }
                catch (Exception exception)
                {
                    // Any failure, including a null user from the fetch, is logged and reported as
                    // false instead of being thrown.
                    Logger.Error(exception);
                    return false;
                }
                return true;
            });
        }

        public async Task<User> GetUserAsync(int userId)
        {
            return await ExecuteApiRequestAsync(async () =>
            {
                if (Api == null)
                    return null;
                return await this.Api?.GetUserAsync(userId);
            });
        }

        public async Task<User> GetOwnUserAsync()
        {
            return await ExecuteApiRequestAsync(async () =>
            {
                if (Api == null)
                {
                    return null;
                }

                var userMe = await Api?.UsersMeGetAsync();
                _userMe = userMe;
                return userMe;
            });
        }

        public async Task<List<PhoneNumberInfo>> GetOwnDisplayNumbersAsync()
        {
            return await ExecuteApiRequestAsync(async () =>
            {
                if (Api == null)
                    return new List<PhoneNumberInfo>();
                // If there is no cached user and the fetch returns null, the lookup falls through
                // to user id 0.
                var ownUser = _userMe ?? await GetOwnUserAsync();

                return await GetUserDisplayNumbersAsync(ownUser?.Id ?? 0) ?? new List<PhoneNumberInfo>();
            });
        }

        public async Task<List<PhoneNumberInfo>> GetOwnExternalDisplayNumbersAsync()
        {
            return await ExecuteApiRequestAsync(async () =>
            {
                if (Api == null)
                {
                    return new List<PhoneNumberInfo>();
                }

                // Filters the combined result of GetOwnDisplayNumbersAsync, so the same assignment
                // filtering applies before the external check.
                return (await GetOwnDisplayNumbersAsync()).Where(displayNumber => displayNumber.IsExternal).ToList();
            });
        }

        public async Task<PhoneNumberInfo> GetOwnDisplayNumber(string displayNumberId)
        {
            return await ExecuteApiRequestAsync(async () =>
            {
                if (Api == null)
                    return null;
                var ownUser = _userMe ?? await GetOwnUserAsync();
                var userNumbers = await Api?.ListPhoneNumberAssignmentAsync(ownUser?.Id ?? 0) ?? new List<PhoneNumberAssignment>();
                foreach (var phoneNumberAssignment in userNumbers)
                {
                    // Matches on the string form of the id, e.g. PhoneNumberId 42 matches "42".
                    // The first match is returned, and unlike GetUserDisplayNumbersAsync no
                    // ServiceId filter is applied here.
                    if (phoneNumberAssignment.PhoneNumberId.ToString().Equals(displayNumberId))
                    {
                        var phoneNumber = await PhoneNumbersService.GetPhoneNumber(phoneNumberAssignment.PhoneNumberId.Value);
                        return new PhoneNumberInfo(phoneNumberAssignment, phoneNumber);
                    }
                }

                return null;
            });
        }

        public async Task<List<PhoneNumberInfo>> GetUserDisplayNumbersAsync(int userId)
        {
            return await ExecuteApiRequestAsync(async () =>
            {
                List<PhoneNumberInfo> displayNumbers = new List<PhoneNumberInfo>();
                if (Api == null)
                    return displayNumbers;
                // Without the phone numbers service no details can be joined, so an empty list is
                // returned.
                if (PhoneNumbersService == null)
                {
                    return displayNumbers;
                }

                var phoneNumberAssignments = await Api?.ListPhoneNumberAssignmentAsync(userId) ?? new List<PhoneNumberAssignment>();
                foreach (var phoneNumberAssignment in phoneNumberAssignments)
                {
                    // Only assignments whose ServiceId equals 1 are kept. Those without a phone
                    // number id, or whose number lookup returns null, are skipped.
                    if (phoneNumberAssignment.ServiceId == 1)
                    {
                        if (phoneNumberAssignment.PhoneNumberId != null)
                        {
                            var phoneNumber = await PhoneNumbersService.GetPhoneNumber(phoneNumberAssignment.PhoneNumberId.Value);
                            if (phoneNumber != null)
                            {
                                displayNumbers.Add(new PhoneNumberInfo(phoneNumberAssignment, phoneNumber));
                            }
                        }
                    }
                }

                return displayNumbers;
            });
        }

        public async Task<List<Account>> GetAccountListAsync()
        {
            return await ExecuteApiRequestAsync(async () =>
            {
                if (Api == null)
                {
                    return new List<Account>();
                }

                return await Api?.GetAccountsListAsync();
            });
        }

        public async Task<string> GetOwnNameAsync()
        {
            var ownUser = _userMe ?? await GetOwnUserAsync();
            // Joins first and family name with a space, e.g. "A" and "B" give "A B". Returns an
            // empty string when no user is available.
            return ownUser == null ? string.Empty : ownUser.FirstName + " " + ownUser.FamilyName;
        }

        /// <summary>
        /// The cached current user, shared by the connect and disconnect hooks and the lookup
        /// methods.
        /// </summary>
        private User _userMe;

        public string GetOwnName()
        {
            if (_userMe == null)
            {
                // Blocks to fill the cache but still returns an empty string on this call; later
                // calls return the name.
                GetOwnUserAsync().Await();
                return string.Empty;
            }
            return _userMe.FirstName + " " + _userMe.FamilyName;
        }
    }
}
