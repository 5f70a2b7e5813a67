/*
 * Checks PhoneNumberConverterService.CleanAndFixDialString against fixed dial strings. Each test
 * builds one converter from three constructor strings, two AddInternalNumberRange calls and the
 * same service number list, and sets all of this up before the first conversion. Each input is
 * normally converted once per source value, and every pair expects the same text. In the
 * assertions, numbers the converter keeps as internal or service numbers stay as dialled, while
 * other short numbers gain "+", the third constructor string and then the second. Numbers with a
 * leading "0" or "00" are rewritten to that "+" form. Tests that swap the two ranges expect
 * identical outputs, so moving the true flag between ranges must not change these results.
 */
namespace CYTEREN.Domain.UnitTests
{
    using System.Collections.Generic;

    using NUnit.Framework;

    using CYTEREN.Domain.Models.Phone;
    using CYTEREN.Domain.Services.Call.Phone.Models;
    using CYTEREN.Domain.Services.Call.Phone;
    using Source = CYTEREN.Domain.Services.Call.Phone.Models.PhoneNumberSource;

    public partial class PhoneNumberConverterTests
    {
        // source names of this test generation, mapped to the main version's members that behave alike
        private static partial class PhoneNumberSource { public const Source SfInternal = Source.IsUserInput, Osip = Source.IsFromAddressbook; }

        /// <summary>
        ///     A test for CleanAndFixDialString
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWithPublicAccessPrefixFedration()
        {
            // The expected outputs put the third string right after "+" and the second after that:
            // "3123" becomes "+" + "49" + "721" + "3123". The first string is "0" here and empty
            // in every later test. The assertions on "0112" and "002419876543" expect one leading
            // "0" to be dropped before the rest of the conversion.
            var phoneNumberConverter = new PhoneNumberConverterService("0", "721", "49");

            // Both ranges share the bounds "100" and "999" and differ only in their first string
            // and in the extra true argument on the second call. Both are added before any
            // conversion, because the assertions below depend on them.
            phoneNumberConverter.AddInternalNumberRange("1", "100", "999");
            // The assertions expect numbers starting with "2", such as "2123", to stay as dialled
            // just like "1123" from the range added without true.
            phoneNumberConverter.AddInternalNumberRange("2", "100", "999", true);

            // The same six entries are used in every test. Three are patterns with a bracketed
            // character class or a trailing "[0-9]*", and three are plain numbers. "112" is listed
            // plainly and is the service number each test checks.
            var serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            // Service numbers are set after the ranges, in the same order in every test.
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            string result;

            // A number in the service list comes back unchanged.
            result = phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.SfInternal);
            Assert.AreEqual("112", result);

            // With the first constructor string set to "0", a "0" in front of a service number is
            // dropped, so "0112" yields "112" and not a "+49" form.
            result = phoneNumberConverter.CleanAndFixDialString("0112", PhoneNumberSource.SfInternal);
            Assert.AreEqual("112", result);

            result = phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.Osip);
            Assert.AreEqual("112", result);

            // A three-digit number with no leading zero stays as dialled under both sources,
            // unlike the two-digit "20" asserted further down.
            result = phoneNumberConverter.CleanAndFixDialString("123", PhoneNumberSource.SfInternal);
            Assert.AreEqual("123", result);

            result = phoneNumberConverter.CleanAndFixDialString("123", PhoneNumberSource.Osip);
            Assert.AreEqual("123", result);

            // Four digits starting with "1", the first range's first string, stay unchanged.
            result = phoneNumberConverter.CleanAndFixDialString("1123", PhoneNumberSource.SfInternal);
            Assert.AreEqual("1123", result);

            result = phoneNumberConverter.CleanAndFixDialString("1123", PhoneNumberSource.Osip);
            Assert.AreEqual("1123", result);

            // Four digits starting with "2", from the range added with true, also stay unchanged,
            // so the flag does not change this result.
            result = phoneNumberConverter.CleanAndFixDialString("2123", PhoneNumberSource.SfInternal);
            Assert.AreEqual("2123", result);

            result = phoneNumberConverter.CleanAndFixDialString("2123", PhoneNumberSource.Osip);
            Assert.AreEqual("2123", result);

            // Four digits starting with "3", for which no range was added, get the full form: "+"
            // + "49" + "721" + "3123" = "+497213123".
            result = phoneNumberConverter.CleanAndFixDialString("3123", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+497213123", result);

            result = phoneNumberConverter.CleanAndFixDialString("3123", PhoneNumberSource.Osip);
            Assert.AreEqual("+497213123", result);

            // A two-digit number is expanded even though it starts with "2": "20" becomes
            // "+4972120". A matching first digit alone does not keep a number as dialled when the
            // range bounds are "100" to "999".
            result = phoneNumberConverter.CleanAndFixDialString("20", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+4972120", result);

            result = phoneNumberConverter.CleanAndFixDialString("20", PhoneNumberSource.Osip);
            Assert.AreEqual("+4972120", result);

            // The expected value fits this trace: one leading "0" is dropped as the access string,
            // then the remaining "02419876543" loses its zero and gains "+49", giving
            // "+492419876543".
            result = phoneNumberConverter.CleanAndFixDialString("002419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            // The second source is given the input with a single leading zero and is expected to
            // give the same "+492419876543". This pair therefore does not compare the two sources
            // on the same text.
            result = phoneNumberConverter.CleanAndFixDialString("02419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);
        }

        /// <summary>
        ///     A test for CleanAndFixDialString
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWithoutPublicAccessPrefixFedration()
        {
            // Same as the previous test except that the first constructor string is empty. No
            // input below carries an extra leading "0" to be removed, and "0112" is not tested.
            var phoneNumberConverter = new PhoneNumberConverterService("", "721", "49");

            // The ranges and service numbers match the previous test, so the outputs for the
            // inputs both tests share are the same.
            phoneNumberConverter.AddInternalNumberRange("1", "100", "999");
            phoneNumberConverter.AddInternalNumberRange("2", "100", "999", true);

            var serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            string result;

            result = phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.SfInternal);
            Assert.AreEqual("112", result);

            result = phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.Osip);
            Assert.AreEqual("112", result);

            // "123" again stays as dialled, so an empty first constructor string does not affect
            // short numbers.
            result = phoneNumberConverter.CleanAndFixDialString("123", PhoneNumberSource.SfInternal);
            Assert.AreEqual("123", result);

            result = phoneNumberConverter.CleanAndFixDialString("123", PhoneNumberSource.Osip);
            Assert.AreEqual("123", result);

            result = phoneNumberConverter.CleanAndFixDialString("1123", PhoneNumberSource.SfInternal);
            Assert.AreEqual("1123", result);

            result = phoneNumberConverter.CleanAndFixDialString("1123", PhoneNumberSource.Osip);
            Assert.AreEqual("1123", result);

            result = phoneNumberConverter.CleanAndFixDialString("2123", PhoneNumberSource.SfInternal);
            Assert.AreEqual("2123", result);

            result = phoneNumberConverter.CleanAndFixDialString("2123", PhoneNumberSource.Osip);
            Assert.AreEqual("2123", result);

            // With no range for "3", the number is still expanded to "+497213123", as it was with
            // the "0" access string.
            result = phoneNumberConverter.CleanAndFixDialString("3123", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+497213123", result);

            result = phoneNumberConverter.CleanAndFixDialString("3123", PhoneNumberSource.Osip);
            Assert.AreEqual("+497213123", result);

            // "20" is still expanded to "+4972120" when the first constructor string is empty.
            result = phoneNumberConverter.CleanAndFixDialString("20", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+4972120", result);

            result = phoneNumberConverter.CleanAndFixDialString("20", PhoneNumberSource.Osip);
            Assert.AreEqual("+4972120", result);

            // With an empty first string, a single leading zero is treated as the national form
            // for both sources: "02419876543" becomes "+49" + "2419876543".
            result = phoneNumberConverter.CleanAndFixDialString("02419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("02419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);
        }

        /// <summary>
        ///     A test for CleanAndFixDialString
        /// </summary>
        [Test]
        public void TestMethodTelCyterenDe()
        {
            // Same constructor strings as the previous test, but both ranges now have the lower
            // bound "10", with upper bounds "199" and "99".
            var phoneNumberConverter = new PhoneNumberConverterService("", "721", "49");

            phoneNumberConverter.AddInternalNumberRange("1", "10", "199");
            // The true flag is on the "2" range here. The next test moves it to the "1" range and
            // expects every result to stay the same.
            phoneNumberConverter.AddInternalNumberRange("2", "10", "99", true);

            var serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            string result;

            result = phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.SfInternal);
            Assert.AreEqual("112", result);

            result = phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.Osip);
            Assert.AreEqual("112", result);

            // Two digits with no leading zero stay as dialled here. With ranges bounded at "100"
            // in the first two tests, "20" became "+4972120".
            result = phoneNumberConverter.CleanAndFixDialString("10", PhoneNumberSource.SfInternal);
            Assert.AreEqual("10", result);

            result = phoneNumberConverter.CleanAndFixDialString("10", PhoneNumberSource.Osip);
            Assert.AreEqual("10", result);

            // Three digits starting with "1" stay unchanged.
            result = phoneNumberConverter.CleanAndFixDialString("120", PhoneNumberSource.SfInternal);
            Assert.AreEqual("120", result);

            result = phoneNumberConverter.CleanAndFixDialString("120", PhoneNumberSource.Osip);
            Assert.AreEqual("120", result);

            // Three digits starting with "2", from "210" up to "299" in the next assertions, stay
            // unchanged.
            result = phoneNumberConverter.CleanAndFixDialString("210", PhoneNumberSource.SfInternal);
            Assert.AreEqual("210", result);

            result = phoneNumberConverter.CleanAndFixDialString("210", PhoneNumberSource.Osip);
            Assert.AreEqual("210", result);

            result = phoneNumberConverter.CleanAndFixDialString("299", PhoneNumberSource.SfInternal);
            Assert.AreEqual("299", result);

            result = phoneNumberConverter.CleanAndFixDialString("299", PhoneNumberSource.Osip);
            Assert.AreEqual("299", result);

            // Six digits starting with "2" are not kept; they become "+" + "49" + "721" +
            // "222222".
            result = phoneNumberConverter.CleanAndFixDialString("222222", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+49721222222", result);

            result = phoneNumberConverter.CleanAndFixDialString("222222", PhoneNumberSource.Osip);
            Assert.AreEqual("+49721222222", result);

            // Seven digits starting with "9", a digit no range was added for, become
            // "+497219876543".
            result = phoneNumberConverter.CleanAndFixDialString("9876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+497219876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("9876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+497219876543", result);

            // A single leading zero is replaced by "+49" for both sources.
            result = phoneNumberConverter.CleanAndFixDialString("02419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("02419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);

            // A "00" start followed by "49" becomes "+49". The result equals the "02419876543"
            // case, so "0049" and a single "0" lead to the same number here.
            result = phoneNumberConverter.CleanAndFixDialString("00492419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("00492419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);

            // A number already in "+" form is returned unchanged under both sources.
            result = phoneNumberConverter.CleanAndFixDialString("+492419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("+492419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);
        }

        /// <summary>
        ///     A test for CleanAndFixDialString
        /// </summary>
        [Test]
        public void TestMethodDevCyterenDe()
        {
            // Identical to the previous test except that the ranges are added in the other order
            // and the true argument moves to the "1" range.
            var phoneNumberConverter = new PhoneNumberConverterService("", "721", "49");

            phoneNumberConverter.AddInternalNumberRange("2", "10", "99");
            phoneNumberConverter.AddInternalNumberRange("1", "10", "199", true);

            var serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            string result;

            // Every input and expected value below repeats the previous test. Any output
            // difference between the two tests could only come from the range order or the flag.
            result = phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.SfInternal);
            Assert.AreEqual("112", result);

            result = phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.Osip);
            Assert.AreEqual("112", result);

            result = phoneNumberConverter.CleanAndFixDialString("10", PhoneNumberSource.SfInternal);
            Assert.AreEqual("10", result);

            result = phoneNumberConverter.CleanAndFixDialString("10", PhoneNumberSource.Osip);
            Assert.AreEqual("10", result);

            result = phoneNumberConverter.CleanAndFixDialString("120", PhoneNumberSource.SfInternal);
            Assert.AreEqual("120", result);

            result = phoneNumberConverter.CleanAndFixDialString("120", PhoneNumberSource.Osip);
            Assert.AreEqual("120", result);

            result = phoneNumberConverter.CleanAndFixDialString("210", PhoneNumberSource.SfInternal);
            Assert.AreEqual("210", result);

            result = phoneNumberConverter.CleanAndFixDialString("210", PhoneNumberSource.Osip);
            Assert.AreEqual("210", result);

            result = phoneNumberConverter.CleanAndFixDialString("299", PhoneNumberSource.SfInternal);
            Assert.AreEqual("299", result);

            result = phoneNumberConverter.CleanAndFixDialString("299", PhoneNumberSource.Osip);
            Assert.AreEqual("299", result);

            // Still expanded, although the true flag now sits on the other range.
            result = phoneNumberConverter.CleanAndFixDialString("222222", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+49721222222", result);

            result = phoneNumberConverter.CleanAndFixDialString("222222", PhoneNumberSource.Osip);
            Assert.AreEqual("+49721222222", result);

            result = phoneNumberConverter.CleanAndFixDialString("9876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+497219876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("9876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+497219876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("02419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("02419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);

            // The "00" plus "49" start gives the same result as in the previous test.
            result = phoneNumberConverter.CleanAndFixDialString("00492419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("00492419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("+492419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("+492419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);
        }

        /// <summary>
        ///     A test for CleanAndFixDialString
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWFederationWithPrefix0()
        {
            // A range now uses "0" as its first string while the first constructor string stays
            // empty. The assertions check which numbers starting with "0" stay as dialled and
            // which get the national "+49" form.
            var phoneNumberConverter = new PhoneNumberConverterService("", "721", "49");

            // Both ranges run from "10" to "99", with "0" and "1" as their first strings.
            phoneNumberConverter.AddInternalNumberRange("0", "10", "99");
            phoneNumberConverter.AddInternalNumberRange("1", "10", "99", true);

            var serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            string result;

            result = phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.SfInternal);
            Assert.AreEqual("112", result);

            result = phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.Osip);
            Assert.AreEqual("112", result);

            // The two-digit numbers "10" and "99" stay as dialled.
            result = phoneNumberConverter.CleanAndFixDialString("10", PhoneNumberSource.SfInternal);
            Assert.AreEqual("10", result);

            result = phoneNumberConverter.CleanAndFixDialString("10", PhoneNumberSource.Osip);
            Assert.AreEqual("10", result);

            result = phoneNumberConverter.CleanAndFixDialString("99", PhoneNumberSource.SfInternal);
            Assert.AreEqual("99", result);

            result = phoneNumberConverter.CleanAndFixDialString("99", PhoneNumberSource.Osip);
            Assert.AreEqual("99", result);

            // Three digits starting with "0" stay as dialled here. The eleven-digit "02419876543"
            // below still becomes "+492419876543", so a leading zero alone does not decide between
            // the two outcomes.
            result = phoneNumberConverter.CleanAndFixDialString("010", PhoneNumberSource.SfInternal);
            Assert.AreEqual("010", result);

            result = phoneNumberConverter.CleanAndFixDialString("010", PhoneNumberSource.Osip);
            Assert.AreEqual("010", result);

            result = phoneNumberConverter.CleanAndFixDialString("099", PhoneNumberSource.SfInternal);
            Assert.AreEqual("099", result);

            result = phoneNumberConverter.CleanAndFixDialString("099", PhoneNumberSource.Osip);
            Assert.AreEqual("099", result);

            // Three digits starting with "1", from "111" to "199", stay unchanged. "111" is not
            // among the plain numbers in the service list.
            result = phoneNumberConverter.CleanAndFixDialString("111", PhoneNumberSource.SfInternal);
            Assert.AreEqual("111", result);

            result = phoneNumberConverter.CleanAndFixDialString("111", PhoneNumberSource.Osip);
            Assert.AreEqual("111", result);

            result = phoneNumberConverter.CleanAndFixDialString("150", PhoneNumberSource.SfInternal);
            Assert.AreEqual("150", result);

            result = phoneNumberConverter.CleanAndFixDialString("150", PhoneNumberSource.Osip);
            Assert.AreEqual("150", result);

            result = phoneNumberConverter.CleanAndFixDialString("199", PhoneNumberSource.SfInternal);
            Assert.AreEqual("199", result);

            result = phoneNumberConverter.CleanAndFixDialString("199", PhoneNumberSource.Osip);
            Assert.AreEqual("199", result);

            // Seven digits starting with "9" are expanded to "+" + "49" + "721" + "9876543".
            result = phoneNumberConverter.CleanAndFixDialString("9876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+497219876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("9876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+497219876543", result);

            // This longer number is not kept by the "0" range; it gets "+49" in place of its
            // leading zero.
            result = phoneNumberConverter.CleanAndFixDialString("02419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("02419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);

            // "0049" followed by the rest gives the same "+492419876543" as the single-zero form.
            result = phoneNumberConverter.CleanAndFixDialString("00492419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("00492419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("+492419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("+492419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);
        }

        /// <summary>
        ///     A test for CleanAndFixDialString
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWFederationWithPrefix0ViceVersa()
        {
            // Mirror of the previous test: the "1" and "0" ranges are added in the other order,
            // with the true flag moved to the "0" range. Every expected value is unchanged.
            var phoneNumberConverter = new PhoneNumberConverterService("", "721", "49");

            phoneNumberConverter.AddInternalNumberRange("1", "10", "99");
            phoneNumberConverter.AddInternalNumberRange("0", "10", "99", true);

            var serviceNumbers = new List<string> { "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110" };
            phoneNumberConverter.SetServiceNumbers(serviceNumbers);

            string result;

            result = phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.SfInternal);
            Assert.AreEqual("112", result);

            result = phoneNumberConverter.CleanAndFixDialString("112", PhoneNumberSource.Osip);
            Assert.AreEqual("112", result);

            // Inputs and outputs below match the previous test one for one.
            result = phoneNumberConverter.CleanAndFixDialString("10", PhoneNumberSource.SfInternal);
            Assert.AreEqual("10", result);

            result = phoneNumberConverter.CleanAndFixDialString("10", PhoneNumberSource.Osip);
            Assert.AreEqual("10", result);

            result = phoneNumberConverter.CleanAndFixDialString("99", PhoneNumberSource.SfInternal);
            Assert.AreEqual("99", result);

            result = phoneNumberConverter.CleanAndFixDialString("99", PhoneNumberSource.Osip);
            Assert.AreEqual("99", result);

            // Three-digit numbers starting with "0" still stay as dialled when the "0" range is
            // the one added with true.
            result = phoneNumberConverter.CleanAndFixDialString("010", PhoneNumberSource.SfInternal);
            Assert.AreEqual("010", result);

            result = phoneNumberConverter.CleanAndFixDialString("010", PhoneNumberSource.Osip);
            Assert.AreEqual("010", result);

            result = phoneNumberConverter.CleanAndFixDialString("099", PhoneNumberSource.SfInternal);
            Assert.AreEqual("099", result);

            result = phoneNumberConverter.CleanAndFixDialString("099", PhoneNumberSource.Osip);
            Assert.AreEqual("099", result);

            // Three digits starting with "1" stay unchanged now that the "1" range is added
            // without true.
            result = phoneNumberConverter.CleanAndFixDialString("111", PhoneNumberSource.SfInternal);
            Assert.AreEqual("111", result);

            result = phoneNumberConverter.CleanAndFixDialString("111", PhoneNumberSource.Osip);
            Assert.AreEqual("111", result);

            result = phoneNumberConverter.CleanAndFixDialString("150", PhoneNumberSource.SfInternal);
            Assert.AreEqual("150", result);

            result = phoneNumberConverter.CleanAndFixDialString("150", PhoneNumberSource.Osip);
            Assert.AreEqual("150", result);

            result = phoneNumberConverter.CleanAndFixDialString("199", PhoneNumberSource.SfInternal);
            Assert.AreEqual("199", result);

            result = phoneNumberConverter.CleanAndFixDialString("199", PhoneNumberSource.Osip);
            Assert.AreEqual("199", result);

            // Expanded as before, with "721" inserted after "+49".
            result = phoneNumberConverter.CleanAndFixDialString("9876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+497219876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("9876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+497219876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("02419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("02419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("00492419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("00492419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);

            // The "+" form passes through unchanged under both sources, as in every other test
            // here.
            result = phoneNumberConverter.CleanAndFixDialString("+492419876543", PhoneNumberSource.SfInternal);
            Assert.AreEqual("+492419876543", result);

            result = phoneNumberConverter.CleanAndFixDialString("+492419876543", PhoneNumberSource.Osip);
            Assert.AreEqual("+492419876543", result);
        }
    }
}
