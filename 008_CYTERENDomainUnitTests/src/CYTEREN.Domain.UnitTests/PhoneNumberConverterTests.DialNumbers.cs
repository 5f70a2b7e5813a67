/*
 * Tests for PhoneNumberConverterService.CleanAndFixDialString, which either returns an internal
 * extension with its spaces removed or turns a dial string into a "+country area number" form.
 * Each test builds a fresh service, registers internal ranges with AddInternalNumberRange, then
 * checks results for three kinds of call: without a source, with the Encodable source and with the
 * User source. Tests come in pairs: one passes "0" as the first constructor argument and the other
 * passes "". The expected results show that with "0", calls without a source must strip that extra
 * leading "0" first, while Encodable and User input is read without it. Leading star codes such as
 * "**9*" and "*2" stay in front of the converted number.
 */
using CYTEREN.Domain.Services.Call.Phone;
using NUnit.Framework;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Rest.Interfaces;
using Source = CYTEREN.Domain.Services.Call.Phone.Models.PhoneNumberSource;


namespace CYTEREN.Domain.UnitTests
{
    [TestFixture]
    public partial class PhoneNumberConverterTests
    {
        // source names of this test generation, mapped to the main version's members that behave alike
        private static partial class PhoneNumberSource { public const Source Encodable = Source.IsFromAddressbook, User = Source.IsFromTapi; }

        /// <summary>
        /// Numbers inside a registered internal range must come back as the bare extension, whether
        /// or not an access prefix is configured and whatever the source.
        /// </summary>
        [Test]
        public void TestMethodDialInternalNumberWithPublicAccessPrefix()
        {
            // "0" is the first argument here, "721" and "49" are the values that later show up as
            // area and country digits, and the remaining arguments are left false or null in every
            // test.
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("0", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            // Range bounds are the second and third arguments and are inclusive: "600" to "600"
            // registers a single extension, so "600" below counts as internal even though it lies
            // outside 100 to 499.
            phoneNumberConverter.AddInternalNumberRange("", "100", "499", false);
            phoneNumberConverter.AddInternalNumberRange("", "600", "600", false);
            Assert.AreEqual("123", phoneNumberConverter.CleanAndFixDialString("123"));
            // Embedded and surrounding spaces are dropped before the range check, so " 1 2 3 "
            // matches 123.
            Assert.AreEqual("123", phoneNumberConverter.CleanAndFixDialString(" 1 2 3 "));
            Assert.AreEqual("600", phoneNumberConverter.CleanAndFixDialString("600"));
            // The Encodable source gives the same internal results, so range matching does not
            // depend on the source.
            Assert.AreEqual("123", phoneNumberConverter.CleanAndFixDialString("123", PhoneNumberSource.Encodable));
            Assert.AreEqual("123", phoneNumberConverter.CleanAndFixDialString(" 1 2 3 ", PhoneNumberSource.Encodable));
            Assert.AreEqual("600", phoneNumberConverter.CleanAndFixDialString("600", PhoneNumberSource.Encodable));
        }

        /// <summary>
        /// Same cases as the test above with an empty first argument, showing that internal
        /// extensions never need the "0" prefix.
        /// </summary>
        [Test]
        public void TestMethodDialInternalNumberWithoutPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            phoneNumberConverter.AddInternalNumberRange("", "100", "499", false);
            phoneNumberConverter.AddInternalNumberRange("", "600", "600", false);
            Assert.AreEqual("123", phoneNumberConverter.CleanAndFixDialString("123"));
            Assert.AreEqual("123", phoneNumberConverter.CleanAndFixDialString(" 1 2 3 "));
            Assert.AreEqual("600", phoneNumberConverter.CleanAndFixDialString("600"));
            Assert.AreEqual("123", phoneNumberConverter.CleanAndFixDialString("123", PhoneNumberSource.Encodable));
            Assert.AreEqual("123", phoneNumberConverter.CleanAndFixDialString(" 1 2 3 ", PhoneNumberSource.Encodable));
            Assert.AreEqual("600", phoneNumberConverter.CleanAndFixDialString("600", PhoneNumberSource.Encodable));
        }

        /// <summary>
        /// External numbers must be expanded to the full "+49721..." form, and star codes in front
        /// must survive unchanged.
        /// </summary>
        [Test]
        public void TestMethodDialExternalNumberWithPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("0", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            // The range stops at 599 here, so "600" is no longer internal and gets the local area
            // and country digits added.
            phoneNumberConverter.AddInternalNumberRange("", "100", "599", false);
            Assert.AreEqual("+49721600", phoneNumberConverter.CleanAndFixDialString("600"));
            // Trace: the configured "0" is stripped, "123456" is left as a local number, and "+49"
            // plus "721" go in front, giving "+49721123456".
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("0123456"));
            // Trace: stripping "0" leaves "0721123456"; its own leading "0" marks a national
            // number, so "721" is taken as the area code and only "+49" is added.
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("00721123456"));
            // "**9*" is kept as is, and the rest goes through the same steps as "00721123456"
            // above.
            Assert.AreEqual("**9*+49721123456", phoneNumberConverter.CleanAndFixDialString("**9*00721123456"));
            // After "*2" come "00721123456", which goes through the same prefix and national
            // steps, so the result keeps "*2" and adds "+49".
            Assert.AreEqual("*2+49721123456", phoneNumberConverter.CleanAndFixDialString("*200721123456"));
            Assert.AreEqual("*2**9*+49721123456", phoneNumberConverter.CleanAndFixDialString("*2**9*00721123456"));
            Assert.AreEqual("**9**2+49721123456", phoneNumberConverter.CleanAndFixDialString("**9**200721123456"));

            // With the Encodable source, input carries no access prefix even though "0" is
            // configured: "123456" is local and "0721123456" is national.
            Assert.AreEqual("+49721600", phoneNumberConverter.CleanAndFixDialString("600", PhoneNumberSource.Encodable));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("0721123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("**9*+49721123456", phoneNumberConverter.CleanAndFixDialString("**9*0721123456", PhoneNumberSource.Encodable));

            // User input also drops the access prefix: "*2" followed by "0721123456" is handled as
            // a national number, whereas the same string without a source needs an extra "0".
            Assert.AreEqual("*2+49721123456", phoneNumberConverter.CleanAndFixDialString("*20721123456", PhoneNumberSource.User));
            // Both orders of the two star codes are kept exactly as given.
            Assert.AreEqual("*2**9*+49721123456", phoneNumberConverter.CleanAndFixDialString("*2**9*0721123456", PhoneNumberSource.User));
            Assert.AreEqual("**9**2+49721123456", phoneNumberConverter.CleanAndFixDialString("**9**20721123456", PhoneNumberSource.User));
        }

        /// <summary>
        /// Dial strings with one leading letter must lose that letter before conversion.
        /// </summary>
        [Test]
        public void TestMethodDialNumberFromWindowsDialer()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("0", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            phoneNumberConverter.AddInternalNumberRange("", "100", "599", false);
            // "T" is dropped, and "0721123456" becomes "+49721123456" through the national step.
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("T0721123456", PhoneNumberSource.User));
            // "P" is dropped; "017512345678" has a national "0", so "+49" replaces it and the
            // whole remaining number is kept.
            Assert.AreEqual("+4917512345678", phoneNumberConverter.CleanAndFixDialString("P017512345678", PhoneNumberSource.User));
        }

        /// <summary>
        /// With no access prefix configured, calls without a source expect the same input as
        /// Encodable and User calls.
        /// </summary>
        [Test]
        public void TestMethodDialExternalNumberWithoutPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            phoneNumberConverter.AddInternalNumberRange("", "100", "599", false);
            Assert.AreEqual("+49721600", phoneNumberConverter.CleanAndFixDialString("600"));
            // Without a prefix to strip, "123456" is already a local number and gets "+49721" in
            // front.
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("123456"));
            // "0721123456" is read directly as a national number: its "0" is replaced by "+49".
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("0721123456"));
            Assert.AreEqual("**9*+49721123456", phoneNumberConverter.CleanAndFixDialString("**9*0721123456"));
            Assert.AreEqual("**9**2+49721123456", phoneNumberConverter.CleanAndFixDialString("**9**20721123456"));
            Assert.AreEqual("*2**9*+49721123456", phoneNumberConverter.CleanAndFixDialString("*2**9*0721123456"));
            // "*2" with no "**9*" is kept and the national number behind it is converted.
            Assert.AreEqual("*2+49721123456", phoneNumberConverter.CleanAndFixDialString("*20721123456"));

            Assert.AreEqual("+49721600", phoneNumberConverter.CleanAndFixDialString("600", PhoneNumberSource.Encodable));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("0721123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("**9*+49721123456", phoneNumberConverter.CleanAndFixDialString("**9*0721123456", PhoneNumberSource.Encodable));

            Assert.AreEqual("*2+49721123456", phoneNumberConverter.CleanAndFixDialString("*20721123456", PhoneNumberSource.User));
            Assert.AreEqual("*2**9*+49721123456", phoneNumberConverter.CleanAndFixDialString("*2**9*0721123456", PhoneNumberSource.User));
            Assert.AreEqual("**9**2+49721123456", phoneNumberConverter.CleanAndFixDialString("**9**20721123456", PhoneNumberSource.User));
        }

        /// <summary>
        /// International numbers must be converted to "+" form, including numbers in the configured
        /// country.
        /// </summary>
        [Test]
        public void TestMethodDialInternationalNumberWithPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("0", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            phoneNumberConverter.AddInternalNumberRange("", "100", "999", false);
            // Trace: the configured "0" is stripped, leaving "001555123456"; "00" marks an
            // international number and becomes "+", giving "+1555123456".
            Assert.AreEqual("+1555123456", phoneNumberConverter.CleanAndFixDialString("0001555123456"));
            // A number already in the configured country written internationally must not get "49"
            // twice: "+49721123456".
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("00049721123456"));
            Assert.AreEqual("**9*+1555123456", phoneNumberConverter.CleanAndFixDialString("**9*0001555123456"));

            // Encodable input has no access prefix, so two zeros, not three, introduce the
            // international number.
            Assert.AreEqual("+1555123456", phoneNumberConverter.CleanAndFixDialString("001555123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("0049721123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("**9*+49721123456", phoneNumberConverter.CleanAndFixDialString("**9*0049721123456", PhoneNumberSource.Encodable));
        }

        /// <summary>
        /// With an empty prefix, calls without a source expect "00" for international numbers,
        /// matching the Encodable results.
        /// </summary>
        [Test]
        public void TestMethodDialInternationalNumberWithoutPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            phoneNumberConverter.AddInternalNumberRange("", "100", "999", false);
            Assert.AreEqual("+1555123456", phoneNumberConverter.CleanAndFixDialString("001555123456"));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("0049721123456"));
            Assert.AreEqual("**9*+1555123456", phoneNumberConverter.CleanAndFixDialString("**9*001555123456"));

            Assert.AreEqual("+1555123456", phoneNumberConverter.CleanAndFixDialString("001555123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("0049721123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("**9*+1555123456", phoneNumberConverter.CleanAndFixDialString("**9*001555123456", PhoneNumberSource.Encodable));
        }

        /// <summary>
        /// Strings that already start with "+" must come back unchanged for every source and every
        /// star code prefix.
        /// </summary>
        [Test]
        public void TestMethodDialCanonicalNumberWithPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("0", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            phoneNumberConverter.AddInternalNumberRange("", "100", "999", false);
            // Other country codes are kept, and no "+49" or "721" is added.
            Assert.AreEqual("+1555123456", phoneNumberConverter.CleanAndFixDialString("+1555123456"));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("+49721123456"));
            Assert.AreEqual("**9*+1555123456", phoneNumberConverter.CleanAndFixDialString("**9*+1555123456"));
            // The star codes and the "+" number behind them stay exactly as typed.
            Assert.AreEqual("**9**2+1555123456", phoneNumberConverter.CleanAndFixDialString("**9**2+1555123456"));
            Assert.AreEqual("*2**9*+1555123456", phoneNumberConverter.CleanAndFixDialString("*2**9*+1555123456"));
            Assert.AreEqual("*2+1555123456", phoneNumberConverter.CleanAndFixDialString("*2+1555123456"));

            Assert.AreEqual("+1555123456", phoneNumberConverter.CleanAndFixDialString("+1555123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("+49721123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("**9*+1555123456", phoneNumberConverter.CleanAndFixDialString("**9*+1555123456", PhoneNumberSource.Encodable));

            // The User source keeps canonical numbers unchanged as well, including both star code
            // orders.
            Assert.AreEqual("+1555123456", phoneNumberConverter.CleanAndFixDialString("+1555123456", PhoneNumberSource.User));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("+49721123456", PhoneNumberSource.User));
            Assert.AreEqual("**9*+1555123456", phoneNumberConverter.CleanAndFixDialString("**9*+1555123456", PhoneNumberSource.User));
            Assert.AreEqual("*2**9*+1555123456", phoneNumberConverter.CleanAndFixDialString("*2**9*+1555123456", PhoneNumberSource.User));
            Assert.AreEqual("*2+1555123456", phoneNumberConverter.CleanAndFixDialString("*2+1555123456", PhoneNumberSource.User));
        }

        /// <summary>
        /// Even with no access prefix, a canonical number with or without "**9*" is returned
        /// unchanged.
        /// </summary>
        [Test]
        public void TestMethodDialCanonicalNumberWithoutPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            phoneNumberConverter.AddInternalNumberRange("", "100", "999", false);
            Assert.AreEqual("+1555123456", phoneNumberConverter.CleanAndFixDialString("+1555123456"));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("+49721123456"));
            Assert.AreEqual("**9*+1555123456", phoneNumberConverter.CleanAndFixDialString("**9*+1555123456"));

            Assert.AreEqual("+1555123456", phoneNumberConverter.CleanAndFixDialString("+1555123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("+49721123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("**9*+1555123456", phoneNumberConverter.CleanAndFixDialString("**9*+1555123456", PhoneNumberSource.Encodable));
        }

        /// <summary>
        /// A "(0)" written after a country code must be removed together with brackets, hyphens and
        /// spaces, for the configured country and for other countries.
        /// </summary>
        [Test]
        public void TestMethodDialTypicalPhoneNumbersWithBadTrunkCode()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("0", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            phoneNumberConverter.AddInternalNumberRange("", "100", "999", false);
            // Trace: spaces and "(0)" are removed, leaving "+49721123456".
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("+49 (0) 721123456", PhoneNumberSource.Encodable));
            // Brackets around "721" are removed but its digits are kept, unlike "(0)"; the hyphen
            // in "1234-56" is dropped too.
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("+49 (0) (721) 1234-56", PhoneNumberSource.Encodable));
            // Trace: the configured "0" is stripped, "+00" is treated as one international marker,
            // "49" follows, and "(0)" is removed, giving "+49721123456".
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("0+0049 (0) 721123456"));
            // The "(0)" rule also holds for a country code other than the configured one.
            Assert.AreEqual("+41555525555", phoneNumberConverter.CleanAndFixDialString("+41 (0) 555525555"));
            Assert.AreEqual("+4366285800", phoneNumberConverter.CleanAndFixDialString("+43 (0) 662 8580-0"));
            Assert.AreEqual("+3211210232", phoneNumberConverter.CleanAndFixDialString("+32 (0)11 210 232"));
            Assert.AreEqual("+33390216000", phoneNumberConverter.CleanAndFixDialString("+33 (0) 3 90 21 60 00"));
            Assert.AreEqual("+31174612421", phoneNumberConverter.CleanAndFixDialString("+31(0)174-612421"));
            Assert.AreEqual("+4614329275", phoneNumberConverter.CleanAndFixDialString("+46 (0)143-292 75"));
            // Same digits after a different country code give the same remaining number with only
            // that code changed.
            Assert.AreEqual("+4414329275", phoneNumberConverter.CleanAndFixDialString("+44 (0)143-292 75"));
        }

        /// <summary>
        /// Numbers whose first digits match the configured country code must not be mistaken for
        /// international numbers.
        /// </summary>
        [Test]
        public void TestMethodDialInternalNumberBeginningWithCountryCodeWithPublicAccessCode()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("0", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            phoneNumberConverter.AddInternalNumberRange("", "100", "999", false);
            // Both bounds of the inclusive range 100 to 999 count as internal, and 410 with its
            // leading "4" stays internal as well.
            Assert.AreEqual("100", phoneNumberConverter.CleanAndFixDialString("100"));
            Assert.AreEqual("410", phoneNumberConverter.CleanAndFixDialString("410"));
            Assert.AreEqual("999", phoneNumberConverter.CleanAndFixDialString("999"));
            // Trace: stripping "0" leaves "490123", a six digit number outside the internal range,
            // so it is local and gets "+49721" in front, not read as country 49.
            Assert.AreEqual("+49721490123", phoneNumberConverter.CleanAndFixDialString("0490123"));
            // Trace: stripping "0" leaves "049034711"; that "0" marks it as national, so "49"
            // after it is an area code and the result is "+49" plus "49034711".
            Assert.AreEqual("+4949034711", phoneNumberConverter.CleanAndFixDialString("0049034711"));
            Assert.AreEqual("+4949024711", phoneNumberConverter.CleanAndFixDialString("0049024711"));
        }

        /// <summary>
        /// Same cases as the test above without the access prefix, so each input has one "0" fewer.
        /// </summary>
        [Test]
        public void TestMethodDialInternalNumberBeginningWithCountryCode()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            phoneNumberConverter.AddInternalNumberRange("", "100", "999", false);
            Assert.AreEqual("100", phoneNumberConverter.CleanAndFixDialString("100"));
            Assert.AreEqual("410", phoneNumberConverter.CleanAndFixDialString("410"));
            Assert.AreEqual("999", phoneNumberConverter.CleanAndFixDialString("999"));
            // "490123" starts with the country code digits but is still a local number:
            // "+49721490123".
            Assert.AreEqual("+49721490123", phoneNumberConverter.CleanAndFixDialString("490123"));
            Assert.AreEqual("+4949034711", phoneNumberConverter.CleanAndFixDialString("049034711"));
            Assert.AreEqual("+4949024711", phoneNumberConverter.CleanAndFixDialString("049024711"));
        }

        /// <summary>
        /// Runs with a one digit area "1" and country "43" to check expansion when the local digits
        /// are short.
        /// </summary>
        [Test]
        public void TestMethodDialTypicalCanonicalPhoneNumberAustria()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("", "1", "43", false, null,
                                                                                       null,
                                                                                       null, null);
            phoneNumberConverter.AddInternalNumberRange("", "100", "999", false);
            // Brackets around "1" are removed and the "1" is kept, so the result is "+431123456".
            Assert.AreEqual("+431123456", phoneNumberConverter.CleanAndFixDialString("+43 (1) 123456", PhoneNumberSource.Encodable));
            // "94960" has five digits and is outside the three digit range 100 to 999, so it gets
            // "+43" and area "1", giving "+43194960".
            Assert.AreEqual("+43194960", phoneNumberConverter.CleanAndFixDialString("94960", PhoneNumberSource.Encodable));

        }

        /// <summary>
        /// Common ways of writing numbers in directories, with brackets, dots, hyphens and
        /// redundant zeros, must all come down to the same canonical form.
        /// </summary>
        [Test]
        public void TestMethodDialTypicalPhoneNumbersWithPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverter = new PhoneNumberConverterService("0", "721", "49", false, null,
                                                                                       null,
                                                                                       null, null);
            phoneNumberConverter.AddInternalNumberRange("", "100", "999", false);
            // "+00" counts as one international marker, so "+0049721123456" is read as
            // "+49721123456" without an extra zero.
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("+0049721123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("+0049 (721) 123456", PhoneNumberSource.Encodable));
            // The national "0" inside "(0721)" is removed after a country code, like "(0)".
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("+0049 (0721) 123456", PhoneNumberSource.Encodable));
            // Dots and hyphens are separators and are removed.
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("+49.721.1234-56", PhoneNumberSource.Encodable));
            // A country code in brackets is accepted, and the brackets are removed with the other
            // separators.
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("(+49) 721 123456", PhoneNumberSource.Encodable));
            Assert.AreEqual("+4979749119416", phoneNumberConverter.CleanAndFixDialString("(+49) 7974 91194-16", PhoneNumberSource.Encodable));
            // A national number in brackets with spaced hyphens becomes "+49721123456": separators
            // go and the leading "0" is replaced by "+49".
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("(0721) 1234 - 56", PhoneNumberSource.Encodable));
            // A leading "0" before "+" is dropped for Encodable input even though that source
            // otherwise has no access prefix.
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("0+49721123456", PhoneNumberSource.Encodable));
            // Without a source the leading "0" is the configured prefix and is stripped, giving
            // the same result as the Encodable call.
            Assert.AreEqual("+49721123456", phoneNumberConverter.CleanAndFixDialString("0+49721123456"));

        }
    }
}
