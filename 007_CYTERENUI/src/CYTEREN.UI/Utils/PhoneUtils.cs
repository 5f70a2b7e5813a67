/*
 * Turns raw phone identifiers into labels for display. Softphones are recognised by a fixed set of
 * id suffixes and are shown by operating system. Other ids are reduced to the part after "SIP/".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CYTEREN.Localization;

namespace CYTEREN.UI.Utils
{
    public static class PhoneUtils
    {
        /// <summary>
        /// Softphone ids are matched by suffix against these keys, and the value is the operating
        /// system name shown to the user.
        /// </summary>
        private static readonly Dictionary<string, string> FriendlyPhoneIdCache = new Dictionary<string, string>
        {
            { ".WinClient", "Windows" },
            { ".MacClient", "Mac" },
            { ".SFandroid", "Android" },
            { ".SFiphone", "iPhone" }
        };

        /// <summary>
        /// Empty ids and the exact id "SIP/default" both show as no telephone. An id ending in
        /// ".SFiphone" shows as the softphone label followed by "(iPhone)".
        /// </summary>
        public static string GetFriendlyPhoneId(this string phoneId)
        {
            if (string.IsNullOrEmpty(phoneId))
            {
                return LocalizationResource.CommonNoTelephone;
            }

            if (phoneId.Equals("SIP/default"))
            {
                return LocalizationResource.CommonNoTelephone;
            }
            
            string phoneStatus = CleanPhoneId(phoneId);
            if (!IsSoftphone(phoneId))
            {
                return phoneStatus;
            }
            
            return $"{LocalizationResource.CommonSoftphone} ({phoneStatus})";
        }
        
        public static string CleanPhoneId(string phoneId)
        {
            if (string.IsNullOrEmpty(phoneId)) return string.Empty;
            
            if (IsSoftphone(phoneId))
            {
                return GetSoftphoneOs(phoneId);
            }

            // Captures the text after "SIP/" up to a closing parenthesis, so "Desk (SIP/1234)"
            // gives "1234". Without a match the id is returned unchanged.
            var regex = new Regex(@"SIP/([^)]+)");
            var group = regex.Match(phoneId).Groups[1];
            return group.Success ? group.Value : phoneId;
        }
        
        public static bool IsSoftphone(string phoneId)
        {
            return !string.IsNullOrEmpty(phoneId) && FriendlyPhoneIdCache.Keys.Any(phoneId.EndsWith);
        }
        
        public static string GetSoftphoneOs(string phoneId)
        {
            if (string.IsNullOrEmpty(phoneId)) return string.Empty;
            
            // With no matching suffix, FirstOrDefault returns a default pair whose Value is null,
            // and that is turned into an empty string.
            var entry = FriendlyPhoneIdCache.FirstOrDefault(x => phoneId.EndsWith(x.Key));

            return entry.Value ?? string.Empty;
        }
    }
}
