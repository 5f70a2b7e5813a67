/*
 * Checks how PhoneNumberConverterService turns raw numbers into three output forms, and how
 * CleanAndFixDialString treats service numbers and internal extensions. Each check builds a fresh
 * service from four constructor arguments and registers one or more internal number ranges. Most
 * checks also set service-number patterns, and then compare the results against literal strings.
 * Setup calls come first in every check, and the expected strings depend on that configuration.
 * Source values come from the nested PhoneNumberSource constants, which map onto members of the
 * aliased domain enum.
 */
using System.Collections.Generic;
using NUnit.Framework;

using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using Source = CYTEREN.Domain.Services.Call.Phone.Models.PhoneNumberSource;

namespace CYTEREN.Domain.UnitTests
{
    public partial class PhoneNumberConverterTests
    {
        // source names of this test generation, mapped to the main version's members that behave alike
        private static partial class PhoneNumberSource
        {
            /// <summary>
            /// Because this nested class has the same name as the domain type, every
            /// PhoneNumberSource.X in the checks below resolves to one of these constants. The
            /// Source alias is used only to reach the real enum. IncomingCallListEntry and
            /// ThickclientListEntry both equal Source.IsUciCallList, so checks that use either name
            /// exercise the same input value.
            /// </summary>
            public const Source IncomingCallListEntry = Source.IsUciCallList, ThickclientListEntry = Source.IsUciCallList,
                UcListEntry = Source.IsUciCallerId, OutgoingCallWebfrontend = Source.IsUserInput;
        }

        /// <summary>
        /// Covers ConvertPhoneNumber with "0" as the first constructor argument, "241" and "49" as
        /// the next two, and a single internal range from 100 to 999. Each call fills three out
        /// values: the displayed form, a national dial form and a "+"-prefixed form.
        /// </summary>
        [Test]
        public void TestMethodCallListEntryWithPublicAccessPrefix()
        {
            // A new instance per check keeps the ranges and patterns from other checks from
            // leaking into these expectations.
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("0", "241", "49", false);
            // With 100..999 registered, three-digit inputs count as internal. The first check
            // relies on this to keep "123" unchanged in all three outputs.
            phoneNumberConverter.AddInternalNumberRange("", "100", "999");

            // "123" lies inside 100..999, so no area or country digits are added to any output.
            phoneNumberConverter.ConvertPhoneNumber("123", PhoneNumberSource.IncomingCallListEntry, out string displayedPhoneNumber, out string phoneNumber, out string tapiPhoneNumber);
            Assert.AreEqual("123", displayedPhoneNumber);
            Assert.AreEqual("123", phoneNumber);
            Assert.AreEqual("123", tapiPhoneNumber);

            // "123456" is outside the internal range. The dial form gets "0" plus "241" in front,
            // giving "0241123456". The "+" form gets "+49" plus "241", giving "+49241123456". The
            // displayed form keeps the input as given.
            phoneNumberConverter.ConvertPhoneNumber("123456", PhoneNumberSource.IncomingCallListEntry, out displayedPhoneNumber, out phoneNumber, out tapiPhoneNumber);
            Assert.AreEqual("123456", displayedPhoneNumber);
            Assert.AreEqual("0241123456", phoneNumber);
            Assert.AreEqual("+49241123456", tapiPhoneNumber);

            // A number that already starts with a single "0" keeps its own area digits ("721"
            // here, not "241"). The "+" form swaps that leading "0" for "+49", giving
            // "+49721123456".
            phoneNumberConverter.ConvertPhoneNumber("0721123456", PhoneNumberSource.IncomingCallListEntry, out displayedPhoneNumber, out phoneNumber, out tapiPhoneNumber);
            Assert.AreEqual("0721123456", displayedPhoneNumber);
            Assert.AreEqual("0721123456", phoneNumber);
            Assert.AreEqual("+49721123456", tapiPhoneNumber);

            phoneNumberConverter.ConvertPhoneNumber("0231123456", PhoneNumberSource.IncomingCallListEntry, out displayedPhoneNumber, out phoneNumber, out tapiPhoneNumber);
            Assert.AreEqual("0231123456", displayedPhoneNumber);
            Assert.AreEqual("0231123456", phoneNumber);
            Assert.AreEqual("+49231123456", tapiPhoneNumber);

            // An input starting with "00" followed by "49" is folded back into the national form:
            // "0049241123456" becomes "0241123456" in the dial form and "+49241123456" in the "+"
            // form. The displayed form still shows the "00" input unchanged.
            phoneNumberConverter.ConvertPhoneNumber("0049241123456", PhoneNumberSource.IncomingCallListEntry, out displayedPhoneNumber, out phoneNumber, out tapiPhoneNumber);
            Assert.AreEqual("0049241123456", displayedPhoneNumber);
            Assert.AreEqual("0241123456", phoneNumber);
            Assert.AreEqual("+49241123456", tapiPhoneNumber);

            // Same folding with a different area: "0049231123456" becomes "0231123456". This shows
            // the folding depends on the "49" after "00", not on the configured "241".
            phoneNumberConverter.ConvertPhoneNumber("0049231123456", PhoneNumberSource.IncomingCallListEntry, out displayedPhoneNumber, out phoneNumber, out tapiPhoneNumber);
            Assert.AreEqual("0049231123456", displayedPhoneNumber);
            Assert.AreEqual("0231123456", phoneNumber);
            Assert.AreEqual("+49231123456", tapiPhoneNumber);

            // With "00" followed by "1", which differs from "49", the dial form stays as entered.
            // Only the "+" form changes, with "00" replaced by "+", giving "+1555123456".
            phoneNumberConverter.ConvertPhoneNumber("001555123456", PhoneNumberSource.IncomingCallListEntry, out displayedPhoneNumber, out phoneNumber, out tapiPhoneNumber);
            Assert.AreEqual("001555123456", displayedPhoneNumber);
            Assert.AreEqual("001555123456", phoneNumber);
            Assert.AreEqual("+1555123456", tapiPhoneNumber);
        }

        /// <summary>
        /// Repeats every input and expectation of the previous check, but with an empty first
        /// constructor argument and the UcListEntry source. Identical outputs show that neither
        /// difference changes what ConvertPhoneNumber returns for these inputs.
        /// </summary>
        [Test]
        public void TestMethodCallListEntryWithoutPublicAccessPrefix()
        {
            // The first argument is empty here. Even so, the dial form below still gains a leading
            // "0", so that "0" does not come from this argument.
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("", "241", "49", false);
            phoneNumberConverter.AddInternalNumberRange("", "100", "999");

            // Inside the 100..999 range, so all three outputs stay "123", as with the other
            // source.
            phoneNumberConverter.ConvertPhoneNumber("123", PhoneNumberSource.UcListEntry, out string displayedPhoneNumber, out string phoneNumber, out string tapiPhoneNumber);
            Assert.AreEqual("123", displayedPhoneNumber);
            Assert.AreEqual("123", phoneNumber);
            Assert.AreEqual("123", tapiPhoneNumber);

            // Still "0241123456" and "+49241123456" even though the first argument is empty.
            phoneNumberConverter.ConvertPhoneNumber("123456", PhoneNumberSource.UcListEntry, out displayedPhoneNumber, out phoneNumber, out tapiPhoneNumber);
            Assert.AreEqual("123456", displayedPhoneNumber);
            Assert.AreEqual("0241123456", phoneNumber);
            Assert.AreEqual("+49241123456", tapiPhoneNumber);

            phoneNumberConverter.ConvertPhoneNumber("0721123456", PhoneNumberSource.UcListEntry, out displayedPhoneNumber, out phoneNumber, out tapiPhoneNumber);
            Assert.AreEqual("0721123456", displayedPhoneNumber);
            Assert.AreEqual("0721123456", phoneNumber);
            Assert.AreEqual("+49721123456", tapiPhoneNumber);

            phoneNumberConverter.ConvertPhoneNumber("0231123456", PhoneNumberSource.UcListEntry, out displayedPhoneNumber, out phoneNumber, out tapiPhoneNumber);
            Assert.AreEqual("0231123456", displayedPhoneNumber);
            Assert.AreEqual("0231123456", phoneNumber);
            Assert.AreEqual("+49231123456", tapiPhoneNumber);

            // The "0049" folding works the same with this source and constructor.
            phoneNumberConverter.ConvertPhoneNumber("0049241123456", PhoneNumberSource.UcListEntry, out displayedPhoneNumber, out phoneNumber, out tapiPhoneNumber);
            Assert.AreEqual("0049241123456", displayedPhoneNumber);
            Assert.AreEqual("0241123456", phoneNumber);
            Assert.AreEqual("+49241123456", tapiPhoneNumber);

            phoneNumberConverter.ConvertPhoneNumber("0049231123456", PhoneNumberSource.UcListEntry, out displayedPhoneNumber, out phoneNumber, out tapiPhoneNumber);
            Assert.AreEqual("0049231123456", displayedPhoneNumber);
            Assert.AreEqual("0231123456", phoneNumber);
            Assert.AreEqual("+49231123456", tapiPhoneNumber);

            // A foreign "00" number again keeps its dial form, and only the "+" form is rewritten.
            phoneNumberConverter.ConvertPhoneNumber("001555123456", PhoneNumberSource.UcListEntry, out displayedPhoneNumber, out phoneNumber, out tapiPhoneNumber);
            Assert.AreEqual("001555123456", displayedPhoneNumber);
            Assert.AreEqual("001555123456", phoneNumber);
            Assert.AreEqual("+1555123456", tapiPhoneNumber);
        }

        /// <summary>
        /// Covers CleanAndFixDialString with "0" as the first argument, the "721" area, the
        /// 100..999 internal range and a list of service-number patterns. The expected results show
        /// that inputs matching a pattern come back without area or country digits, whichever
        /// source is used.
        /// </summary>
        [Test]
        public void TestMethodDialEmergencyNumberWithPublicAccessPrefix()
        {
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("0", "721", "49", false);
            phoneNumberConverter.AddInternalNumberRange("", "100", "999");
            // The entries are patterns, not fixed numbers. "118[0-9]*" matches "11880" as well as
            // "118". The same six-entry list appears in every CleanAndFixDialString check in this
            // file, so only the constructor and ranges change between checks.
            List<string> serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            // Service patterns must be set before CleanAndFixDialString is called, because the
            // expectations below depend on them.
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            // "112" is both inside 100..999 and matched by a pattern, so it passes through
            // unchanged for both sources.
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.ThickclientListEntry));
            // "11880" is five digits, outside 100..999, but "118[0-9]*" matches it. It is returned
            // unchanged instead of gaining "+49721".
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.ThickclientListEntry));
            // With "0" as the first argument, a leading "0" in front of a pattern match is
            // dropped: "0112" becomes "112" and "011880" becomes "11880".
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("0112", PhoneNumberSource.OutgoingCallWebfrontend));
            // The same stripping holds for the UcListEntry source, which maps to a different enum
            // member than the web-frontend source.
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("0112", PhoneNumberSource.UcListEntry));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("011880", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("011880", PhoneNumberSource.UcListEntry));
        }

        /// <summary>
        /// Same as the previous check, but the internal range is 1000..9999. That makes "112" no
        /// longer internal, so only the service pattern keeps it unchanged.
        /// </summary>
        [Test]
        public void TestMethodDialEmergencyNumberWithPublicAccessPrefixLongInternalNumbers()
        {
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("0", "721", "49", false);
            // Four-digit range: neither "112" nor "11880" falls inside it.
            phoneNumberConverter.AddInternalNumberRange("", "1000", "9999");
            List<string> serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            // "112" is outside 1000..9999 but still comes back as "112". A pattern match alone is
            // enough to avoid the "+49721" prefix.
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.ThickclientListEntry));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.ThickclientListEntry));
            // The leading "0" is still stripped when the internal range does not contain the
            // result.
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("0112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("011880", PhoneNumberSource.OutgoingCallWebfrontend));
        }

        /// <summary>
        /// Uses the two-digit range 10..99, so every service number below is longer than any
        /// internal extension.
        /// </summary>
        [Test]
        public void TestMethodDialEmergencyNumberWithPublicAccessPrefixShortInternalNumbers()
        {
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("0", "721", "49", false);
            // Range 10..99 leaves both "112" and "11880" outside the internal set.
            phoneNumberConverter.AddInternalNumberRange("", "10", "99");
            List<string> serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            // The expected results match the 100..999 and 1000..9999 variants, showing that range
            // width does not change how service numbers are handled.
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.ThickclientListEntry));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.ThickclientListEntry));
            // "0112" loses its leading "0" just as in the other range sizes.
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("0112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("011880", PhoneNumberSource.OutgoingCallWebfrontend));
        }

        /// <summary>
        /// Uses two internal ranges with the same 10..99 bounds. They differ in the first argument
        /// ("1" and "2") and in a trailing flag (false and true). Service numbers are still
        /// expected unchanged.
        /// </summary>
        [Test]
        public void TestMethodDialEmergencyNumberWithPublicAccessPrefixFederation()
        {
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("0", "721", "49", false);
            // The four-argument overload adds a boolean after the bounds. The three-argument calls
            // elsewhere in the file omit it.
            phoneNumberConverter.AddInternalNumberRange("1", "10", "99", false);
            phoneNumberConverter.AddInternalNumberRange("2", "10", "99", true);
            List<string> serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            // Neither range nor flag changes the outcome for "112" or "11880".
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.ThickclientListEntry));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.ThickclientListEntry));
            // Leading-"0" stripping also holds with the two flagged ranges, for both sources
            // checked.
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("0112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("0112", PhoneNumberSource.UcListEntry));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("011880", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("011880", PhoneNumberSource.UcListEntry));
        }

        /// <summary>
        /// Same service-number checks as before, but with an empty first constructor argument. Only
        /// inputs without a leading "0" are checked here.
        /// </summary>
        [Test]
        public void TestMethodDialEmergencyNumberWithoutPublicAccessPrefix()
        {
            // An empty first argument with the "721" area and the 100..999 range.
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("", "721", "49", false);
            phoneNumberConverter.AddInternalNumberRange("", "100", "999");
            List<string> serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            // Pattern matches come back unchanged when the first argument is empty, as they do
            // when it is "0".
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.ThickclientListEntry));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.ThickclientListEntry));
        }

        /// <summary>
        /// Empty first argument combined with the four-digit internal range.
        /// </summary>
        [Test]
        public void TestMethodDialEmergencyNumberWithoutPublicAccessPrefixLongInternalNumbers()
        {
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("", "721", "49", false);
            // "112" and "11880" are both outside 1000..9999, so only the patterns keep them
            // unchanged.
            phoneNumberConverter.AddInternalNumberRange("", "1000", "9999");
            List<string> serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.ThickclientListEntry));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.ThickclientListEntry));
        }

        /// <summary>
        /// Empty first argument combined with the two-digit internal range.
        /// </summary>
        [Test]
        public void TestMethodDialEmergencyNumberWithoutPublicAccessPrefixShortInternalNumbers()
        {
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("", "721", "49", false);
            // With 10..99, none of the inputs below is an internal extension.
            phoneNumberConverter.AddInternalNumberRange("", "10", "99");
            List<string> serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.ThickclientListEntry));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.ThickclientListEntry));
        }

        /// <summary>
        /// Empty first argument with the two flagged 10..99 ranges.
        /// </summary>
        [Test]
        public void TestMethodDialEmergencyNumberWithoutPublicAccessPrefixFederation()
        {
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("", "721", "49", false);
            // The same two range registrations as in the earlier flagged check, so only the first
            // constructor argument differs between the two checks.
            phoneNumberConverter.AddInternalNumberRange("1", "10", "99", false);
            phoneNumberConverter.AddInternalNumberRange("2", "10", "99", true);
            List<string> serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.ThickclientListEntry));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("11880", phoneNumberConverter.CleanAndFixDialString("11880", PhoneNumberSource.ThickclientListEntry));
        }

        /// <summary>
        /// Covers where internal numbers end and outside numbers begin, with "0" as the first
        /// argument and a 10..199 range. Numbers inside the range stay short, and numbers outside
        /// it get "+49" plus "721" in front.
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWithPublicAccessPrefix()
        {
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("0", "721", "49", false);
            // Bounds are inclusive. "10" and "199" are both expected back unchanged below.
            phoneNumberConverter.AddInternalNumberRange("", "10", "199");
            List<string> serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            // "112" lies inside 10..199 and also matches a pattern, so it is unchanged either way.
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.OutgoingCallWebfrontend));
            // "0112" drops the leading "0" and yields "112".
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("0112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.ThickclientListEntry));
            // The lower bound "10" is itself internal and is returned as entered.
            Assert.AreEqual("10", phoneNumberConverter.CleanAndFixDialString("10", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("10", phoneNumberConverter.CleanAndFixDialString("10", PhoneNumberSource.ThickclientListEntry));
            Assert.AreEqual("199", phoneNumberConverter.CleanAndFixDialString("199", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("199", phoneNumberConverter.CleanAndFixDialString("199", PhoneNumberSource.ThickclientListEntry));
            // "500" is above 199 and matches no pattern, so it becomes "+49" + "721" + "500" =
            // "+49721500" for both sources.
            Assert.AreEqual("+49721500", phoneNumberConverter.CleanAndFixDialString("500", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("+49721500", phoneNumberConverter.CleanAndFixDialString("500", PhoneNumberSource.ThickclientListEntry));
        }

        /// <summary>
        /// Two separate ranges, 10..199 and 700..899, with "0" as the first argument. Values on
        /// each bound stay short, and values in the gap or above the top range get the "+49721"
        /// prefix.
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWithPublicAccessPrefixTwoRanges()
        {
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("0", "721", "49", false);
            // Ranges are added one after another. The results below show both ranges are in effect
            // together rather than the second replacing the first.
            phoneNumberConverter.AddInternalNumberRange("", "10", "199");
            phoneNumberConverter.AddInternalNumberRange("", "700", "899");
            List<string> serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("0112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.ThickclientListEntry));
            // "123" falls in the first range, so it is unchanged.
            Assert.AreEqual("123", phoneNumberConverter.CleanAndFixDialString("123", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("123", phoneNumberConverter.CleanAndFixDialString("123", PhoneNumberSource.ThickclientListEntry));
            // "700" is the lower bound of the second range and stays "700". "899" below is its
            // upper bound and stays "899".
            Assert.AreEqual("700", phoneNumberConverter.CleanAndFixDialString("700", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("700", phoneNumberConverter.CleanAndFixDialString("700", PhoneNumberSource.ThickclientListEntry));
            Assert.AreEqual("899", phoneNumberConverter.CleanAndFixDialString("899", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("899", phoneNumberConverter.CleanAndFixDialString("899", PhoneNumberSource.ThickclientListEntry));
            // "900" is one above the second range's upper bound and becomes "+49721900".
            Assert.AreEqual("+49721900", phoneNumberConverter.CleanAndFixDialString("900", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("+49721900", phoneNumberConverter.CleanAndFixDialString("900", PhoneNumberSource.ThickclientListEntry));
            // "699" is one below the second range's lower bound and becomes "+49721699", so the
            // gap between the ranges is not internal.
            Assert.AreEqual("+49721699", phoneNumberConverter.CleanAndFixDialString("699", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("+49721699", phoneNumberConverter.CleanAndFixDialString("699", PhoneNumberSource.ThickclientListEntry));
            // "500" lies in the gap between 199 and 700 and is prefixed like any outside number.
            Assert.AreEqual("+49721500", phoneNumberConverter.CleanAndFixDialString("500", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("+49721500", phoneNumberConverter.CleanAndFixDialString("500", PhoneNumberSource.ThickclientListEntry));
        }

        /// <summary>
        /// Same 10..199 range with an empty first argument, adding two-digit and one-digit inputs.
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWithoutPublicAccessPrefix()
        {
            Services.Call.Phone.PhoneNumberConverterService phoneNumberConverter = new Services.Call.Phone.PhoneNumberConverterService("", "721", "49", false);
            // Only one range is registered, so anything outside 10..199 that matches no pattern
            // gets "+49721".
            phoneNumberConverter.AddInternalNumberRange("", "10", "199");
            List<string> serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("112", phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.ThickclientListEntry));
            Assert.AreEqual("123", phoneNumberConverter.CleanAndFixDialString("123", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("123", phoneNumberConverter.CleanAndFixDialString("123", PhoneNumberSource.ThickclientListEntry));
            Assert.AreEqual("10", phoneNumberConverter.CleanAndFixDialString("10", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("10", phoneNumberConverter.CleanAndFixDialString("10", PhoneNumberSource.ThickclientListEntry));
            // "50" must count as internal. An ordinal text comparison would place "50" after "199"
            // and reject it, so the range check has to compare by numeric value.
            Assert.AreEqual("50", phoneNumberConverter.CleanAndFixDialString("50", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("50", phoneNumberConverter.CleanAndFixDialString("50", PhoneNumberSource.ThickclientListEntry));
            Assert.AreEqual("199", phoneNumberConverter.CleanAndFixDialString("199", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("199", phoneNumberConverter.CleanAndFixDialString("199", PhoneNumberSource.ThickclientListEntry));
            // "500" is outside the range and gets the prefix, as in the "0" variant.
            Assert.AreEqual("+49721500", phoneNumberConverter.CleanAndFixDialString("500", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("+49721500", phoneNumberConverter.CleanAndFixDialString("500", PhoneNumberSource.ThickclientListEntry));
            // A single digit "9" is below the lower bound 10, so it is prefixed too: "+49" + "721"
            // + "9" = "+497219".
            Assert.AreEqual("+497219", phoneNumberConverter.CleanAndFixDialString("9", PhoneNumberSource.OutgoingCallWebfrontend));
            Assert.AreEqual("+497219", phoneNumberConverter.CleanAndFixDialString("9", PhoneNumberSource.ThickclientListEntry));
        }
    }
}
