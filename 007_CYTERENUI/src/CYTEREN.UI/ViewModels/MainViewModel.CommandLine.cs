/*
 * Turns command-line arguments into an outgoing call. The main window is reactivated before any
 * argument is read, so every start brings it forward, whether or not it carries a number.
 */
using System;
using System.Linq;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils.CommandLine;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels
{
    public partial class MainViewModel
    {
        private static readonly string[] CallProtocols = ["tel:", "callto:"];

        /// <summary>
        /// A plain start brings the main window to the front; a "tel:" or "callto:" link places a call to its number.
        /// </summary>
        private void HandleCommonArgs(CommonCommandLineArgs commonArgs)
        {
            _windowInteropService.ReactivateMainAsync().Await();

            var phoneNumber = commonArgs.Arguments
                .Select(argument => CallProtocols
                    .Where(protocol => argument.StartsWith(protocol, StringComparison.OrdinalIgnoreCase))
                    .Select(protocol => Uri.UnescapeDataString(argument.Substring(protocol.Length)).TrimStart('/'))
                    .FirstOrDefault())
                .FirstOrDefault(number => !string.IsNullOrWhiteSpace(number));
            // Null when no argument has a scheme or every result is blank.
            if (phoneNumber is null)
            {
                return;
            }

            _phoneService.PlaceCallWithPhoneAsync(phoneNumber, phoneNumberSource: PhoneNumberSource.IsFromUnknownSource).Await();
        }
    }
}
