/*
 * Checks PhoneNumberConverterService.CleanAndFixDialString against fixed inputs for several
 * country settings. Each test builds its own service, registers 100 to 999 as an internal range
 * and then asserts the normalised strings. The expected values show the rules under test.
 * Separators and brackets are dropped. A leading 00 or plus starts an international number, and so
 * does 011 under country code 1. Other numbers get a plus and the configured country code,
 * internal short numbers come back unchanged, and SIP URIs lose their scheme and host part. Tests
 * that pass "0" as the first constructor argument show the source argument deciding whether that
 * digit is stripped first.
 */
using NUnit.Framework;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Call.Phone;
using Source = CYTEREN.Domain.Services.Call.Phone.Models.PhoneNumberSource;

namespace CYTEREN.Domain.UnitTests
{
    public partial class PhoneNumberConverterTests
    {
        // source names of this test generation, mapped to the main version's members that behave alike
        private static partial class PhoneNumberSource { public const Source Optiset = Source.IsUserInput; }

        /// <summary>
        /// The service is given 721 and 49 and no leading access digit, so these inputs exercise
        /// only the cleanup of formatting and of redundant zeros around the country code.
        /// </summary>
        [Test]
        public void TestMethodDialTypicalPhoneNumbersWithoutPublicAccessPrefix()
        {
            // The first argument is left empty here; the WithPublicAccessPrefix tests pass "0"
            // there and show that digit being stripped from Optiset input. The last argument is
            // false in every test in this file.
            PhoneNumberConverterService phoneNumberConverterService = new("", "721", "49", false);

            // Registered before any conversion, as in every test here; the three-digit inputs
            // asserted later fall inside this range.
            phoneNumberConverterService.AddInternalNumberRange("", "100", "999", false);

            // Spaces, brackets and dashes go, 00 becomes a plus and the (0) after 49 is dropped,
            // giving +4925729365555; the group 2572 differs from the configured 721 and is kept as
            // given.
            Assert.AreEqual("+4925729365555", phoneNumberConverterService.CleanAndFixDialString("0049 (0)2572-9365-555"));
            // A plus followed by 00 collapses to a single plus: +0049721123456 gives +49721123456.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+0049721123456"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+0049 (721) 123456"));
            // The zero inside the brackets is dropped even after a +0049 prefix, so (0721) ends as
            // 721.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+0049 (0721) 123456"));
            // (0) right after the country code is removed, so the asserted result holds no 0
            // between 49 and 721.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+49 (0) 721123456"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+49 (0) (721) 1234-56"));
            // Dots count as separators just like spaces and dashes.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+49.721.1234-56"));
            // No country code in the input: the leading 0 of 0721 is dropped and +49 put in front,
            // giving +49721123456.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("(0721) 1234 - 56"));
            // The unmatched closing bracket after +49 is still discarded, and 151042-15 joins to
            // 15104215.
            Assert.AreEqual("+4972115104215", phoneNumberConverterService.CleanAndFixDialString("+49) (0721) 151042-15"));
            // A plain 0 after the country code, with no brackets, is removed as well: +49 0671
            // 257-21 becomes +4967125721.
            Assert.AreEqual("+4967125721", phoneNumberConverterService.CleanAndFixDialString("+49 0671 257-21"));
        }

        /// <summary>
        /// Country code 423 with an empty second argument and no leading access digit.
        /// </summary>
        [Test]
        public void TestMethodDialLiechtensteinPhoneNumbersWithoutPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverterService = new("", "", "423", false);

            phoneNumberConverterService.AddInternalNumberRange("", "100", "999", false);

            // Numbers already in plus form, foreign or domestic, pass through unchanged.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+49721123456"));
            Assert.AreEqual("+423123456", phoneNumberConverterService.CleanAndFixDialString("+423123456"));
            // 00 marks an international number here too: 0049721123456 becomes +49721123456.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("0049721123456"));
            // Unlike the 49 setup with 721, a single leading 0 is kept: 0721123456 only gets +423
            // in front, giving +4230721123456.
            Assert.AreEqual("+4230721123456", phoneNumberConverterService.CleanAndFixDialString("0721123456"));
            // A number with no prefix at all gets the plus and country code: +423721123456.
            Assert.AreEqual("+423721123456", phoneNumberConverterService.CleanAndFixDialString("721123456"));
            // 112 lies in the 100 to 999 range and comes back unchanged, with no plus or country
            // code.
            Assert.AreEqual("112", phoneNumberConverterService.CleanAndFixDialString("112"));
            Assert.AreEqual("100", phoneNumberConverterService.CleanAndFixDialString("100"));
        }

        /// <summary>
        /// Same 423 setup but with "0" as the first constructor argument, so some results now
        /// depend on the source passed with each number.
        /// </summary>
        [Test]
        public void TestMethodDialLiechtensteinPhoneNumbersWithPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverterService = new("0", "", "423", false);

            phoneNumberConverterService.AddInternalNumberRange("", "100", "999", false);

            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+49721123456"));
            Assert.AreEqual("+423123456", phoneNumberConverterService.CleanAndFixDialString("+423123456"));
            // Address-book numbers keep their leading 0: 0049721123456 gives the same result as in
            // the test without that argument.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("0049721123456", Source.IsFromAddressbook));
            Assert.AreEqual("+4230721123456", phoneNumberConverterService.CleanAndFixDialString("0721123456", Source.IsFromAddressbook));
            // Called without a source; the input has no leading 0, and the result matches the test
            // without that argument.
            Assert.AreEqual("+423721123456", phoneNumberConverterService.CleanAndFixDialString("721123456"));
            Assert.AreEqual("112", phoneNumberConverterService.CleanAndFixDialString("112"));
            Assert.AreEqual("100", phoneNumberConverterService.CleanAndFixDialString("100"));

            // For Optiset input the first 0 is removed before conversion: 00049721123456 becomes
            // 0049721123456, then +49721123456.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("00049721123456", PhoneNumberSource.Optiset));
            // 00721123456 loses one 0 to become 0721123456, which with these settings keeps its
            // remaining 0 and yields +4230721123456.
            Assert.AreEqual("+4230721123456", phoneNumberConverterService.CleanAndFixDialString("00721123456", PhoneNumberSource.Optiset));
            // 0721123456 loses its only leading 0 to become 721123456, giving +423721123456; the
            // address-book call above keeps that 0 for the same digits.
            Assert.AreEqual("+423721123456", phoneNumberConverterService.CleanAndFixDialString("0721123456", PhoneNumberSource.Optiset));
        }

        [Test]
        public void TestMethodDialLuxembourgPhoneNumbersWithoutPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverterService = new("", "", "352", false);


            phoneNumberConverterService.AddInternalNumberRange("", "100", "999", false);

            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+49721123456"));
            Assert.AreEqual("+352123456", phoneNumberConverterService.CleanAndFixDialString("+352123456"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("0049721123456"));
            // As with 423, a single leading 0 is kept and only +352 is added.
            Assert.AreEqual("+3520721123456", phoneNumberConverterService.CleanAndFixDialString("0721123456"));
            Assert.AreEqual("+352721123456", phoneNumberConverterService.CleanAndFixDialString("721123456"));
            Assert.AreEqual("112", phoneNumberConverterService.CleanAndFixDialString("112"));
            Assert.AreEqual("100", phoneNumberConverterService.CleanAndFixDialString("100"));
        }

        /// <summary>
        /// Prefix variant for 352; each expected value follows the 423 prefix test with 352 in
        /// place of 423.
        /// </summary>
        [Test]
        public void TestMethodDialLuxembourgPhoneNumbersWithPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverterService = new("0", "", "352", false);

            phoneNumberConverterService.AddInternalNumberRange("", "100", "999", false);

            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+49721123456"));
            Assert.AreEqual("+352123456", phoneNumberConverterService.CleanAndFixDialString("+352123456"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("0049721123456", Source.IsFromAddressbook));
            Assert.AreEqual("+3520721123456", phoneNumberConverterService.CleanAndFixDialString("0721123456", Source.IsFromAddressbook));
            Assert.AreEqual("+352721123456", phoneNumberConverterService.CleanAndFixDialString("721123456"));
            Assert.AreEqual("112", phoneNumberConverterService.CleanAndFixDialString("112"));
            Assert.AreEqual("100", phoneNumberConverterService.CleanAndFixDialString("100"));

            // Optiset input loses one leading 0 first: 00049721123456 becomes 0049721123456 and
            // then +49721123456.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("00049721123456", PhoneNumberSource.Optiset));
            // 00721123456 becomes 0721123456 and then +3520721123456.
            Assert.AreEqual("+3520721123456", phoneNumberConverterService.CleanAndFixDialString("00721123456", PhoneNumberSource.Optiset));
            Assert.AreEqual("+352721123456", phoneNumberConverterService.CleanAndFixDialString("0721123456", PhoneNumberSource.Optiset));
        }

        /// <summary>
        /// Country code 1 with 555 as second argument; international numbers here start with 011
        /// instead of 00.
        /// </summary>
        [Test]
        public void TestMethodDialUsaPhoneNumbersWithoutPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverterService = new("", "555", "1", false);

            phoneNumberConverterService.AddInternalNumberRange("", "100", "999", false);

            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+49721123456"));
            Assert.AreEqual("+15551234567", phoneNumberConverterService.CleanAndFixDialString("+15551234567"));
            // Dashes dropped and +1 added: 555-1234567 becomes +15551234567.
            Assert.AreEqual("+15551234567", phoneNumberConverterService.CleanAndFixDialString("555-1234567"));
            // A different leading group, 123, is kept as given and not replaced by 555:
            // +11231234567.
            Assert.AreEqual("+11231234567", phoneNumberConverterService.CleanAndFixDialString("123-1234567"));
            // 011 is taken as the international prefix, leaving 1555..., which becomes
            // +15551234567.
            Assert.AreEqual("+15551234567", phoneNumberConverterService.CleanAndFixDialString("0111555-1234567"));
            // 01149721123456 drops 011 and becomes +49721123456.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("01149721123456"));
            // 911 is in the internal 100 to 999 range and is returned as is.
            Assert.AreEqual("911", phoneNumberConverterService.CleanAndFixDialString("911"));
            Assert.AreEqual("100", phoneNumberConverterService.CleanAndFixDialString("100"));
        }

        /// <summary>
        /// Same as above with "0" as first argument; address-book inputs are given without that
        /// digit and match the earlier test.
        /// </summary>
        [Test]
        public void TestMethodDialUsaPhoneNumbersWithPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverterService = new("0", "555", "1", false);

            phoneNumberConverterService.AddInternalNumberRange("", "100", "999", false);

            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+49721123456"));
            Assert.AreEqual("+15551234567", phoneNumberConverterService.CleanAndFixDialString("+15551234567"));
            Assert.AreEqual("+15551234567", phoneNumberConverterService.CleanAndFixDialString("555-1234567", Source.IsFromAddressbook));
            Assert.AreEqual("+11231234567", phoneNumberConverterService.CleanAndFixDialString("123-1234567", Source.IsFromAddressbook));
            Assert.AreEqual("+15551234567", phoneNumberConverterService.CleanAndFixDialString("0111555-1234567", Source.IsFromAddressbook));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("01149721123456", Source.IsFromAddressbook));
            Assert.AreEqual("911", phoneNumberConverterService.CleanAndFixDialString("911"));
            Assert.AreEqual("100", phoneNumberConverterService.CleanAndFixDialString("100"));

            // User input carries the extra 0: 0555-1234567 loses it and then converts like
            // 555-1234567.
            Assert.AreEqual("+15551234567", phoneNumberConverterService.CleanAndFixDialString("0555-1234567", PhoneNumberSource.Optiset));
            Assert.AreEqual("+11231234567", phoneNumberConverterService.CleanAndFixDialString("0123-1234567", PhoneNumberSource.Optiset));
            // 00111555-1234567 loses one 0, leaving 0111555-1234567, whose 011 marks it as
            // international: +15551234567.
            Assert.AreEqual("+15551234567", phoneNumberConverterService.CleanAndFixDialString("00111555-1234567", PhoneNumberSource.Optiset));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("001149721123456", PhoneNumberSource.Optiset));
            // 911 and 100 start with no 0, and even as Optiset input they come back unchanged.
            Assert.AreEqual("911", phoneNumberConverterService.CleanAndFixDialString("911", PhoneNumberSource.Optiset));
            Assert.AreEqual("100", phoneNumberConverterService.CleanAndFixDialString("100", PhoneNumberSource.Optiset));
        }

        /// <summary>
        /// Country code 48 with an empty second argument: the same expected pattern as for 423 and
        /// 352.
        /// </summary>
        [Test]
        public void TestMethodDialPolandPhoneNumbersWithoutPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverterService = new("", "", "48", false);

            phoneNumberConverterService.AddInternalNumberRange("", "100", "999", false);

            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+49721123456"));
            // +482123456 is already complete and passes through.
            Assert.AreEqual("+482123456", phoneNumberConverterService.CleanAndFixDialString("+482123456"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("0049721123456"));
            // 0721123456 keeps its 0 here as well: +480721123456.
            Assert.AreEqual("+480721123456", phoneNumberConverterService.CleanAndFixDialString("0721123456"));
            Assert.AreEqual("+48721123456", phoneNumberConverterService.CleanAndFixDialString("721123456"));
            Assert.AreEqual("112", phoneNumberConverterService.CleanAndFixDialString("112"));
            Assert.AreEqual("100", phoneNumberConverterService.CleanAndFixDialString("100"));
        }

        /// <summary>
        /// Prefix variant for 48, following the 423 and 352 prefix tests.
        /// </summary>
        [Test]
        public void TestMethodDialPolandPhoneNumbersWithPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverterService = new("0", "", "48", false);

            phoneNumberConverterService.AddInternalNumberRange("", "100", "999", false);

            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("+49721123456"));
            Assert.AreEqual("+482123456", phoneNumberConverterService.CleanAndFixDialString("+482123456"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("0049721123456", Source.IsFromAddressbook));
            Assert.AreEqual("+480721123456", phoneNumberConverterService.CleanAndFixDialString("0721123456", Source.IsFromAddressbook));
            Assert.AreEqual("+48721123456", phoneNumberConverterService.CleanAndFixDialString("721123456"));
            Assert.AreEqual("112", phoneNumberConverterService.CleanAndFixDialString("112"));
            Assert.AreEqual("100", phoneNumberConverterService.CleanAndFixDialString("100"));

            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("00049721123456", PhoneNumberSource.Optiset));
            // 00721123456 loses one 0 as Optiset input, then keeps the remaining 0: +480721123456.
            Assert.AreEqual("+480721123456", phoneNumberConverterService.CleanAndFixDialString("00721123456", PhoneNumberSource.Optiset));
            Assert.AreEqual("+48721123456", phoneNumberConverterService.CleanAndFixDialString("0721123456", PhoneNumberSource.Optiset));
        }

        [Test]
        public void TestMethodDialSipUrisWithoutPublicAccessPrefix()
        {
            PhoneNumberConverterService phoneNumberConverterService = new("", "721", "49", false);

            phoneNumberConverterService.AddInternalNumberRange("", "100", "999", false);

            // With no prefix digit configured, Optiset and default calls give the same results, as
            // each pair below shows.
            Assert.AreEqual("+1555123456", phoneNumberConverterService.CleanAndFixDialString("sip:+1555123456@domain.com", PhoneNumberSource.Optiset));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:+49721123456@domain.com", PhoneNumberSource.Optiset));
            Assert.AreEqual("+1555123456", phoneNumberConverterService.CleanAndFixDialString("sip:+1555123456@domain.com"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:+49721123456@domain.com"));
            // Without an @ part the URI is still reduced to its number.
            Assert.AreEqual("+1555123456", phoneNumberConverterService.CleanAndFixDialString("sip:+1555123456", PhoneNumberSource.Optiset));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:+49721123456", PhoneNumberSource.Optiset));
            Assert.AreEqual("+1555123456", phoneNumberConverterService.CleanAndFixDialString("sip:+1555123456"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:+49721123456"));

            // The user part may be a national number: 0721123456 loses its 0 and gets +49, as in
            // the first test.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:0721123456@domain.com", PhoneNumberSource.Optiset));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:0721123456@domain.com"));
            // 00 inside a URI marks an international number just as in a plain string:
            // 001555123456 becomes +1555123456.
            Assert.AreEqual("+1555123456", phoneNumberConverterService.CleanAndFixDialString("sip:001555123456@domain.com", PhoneNumberSource.Optiset));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:0049721123456@domain.com", PhoneNumberSource.Optiset));
            Assert.AreEqual("+1555123456", phoneNumberConverterService.CleanAndFixDialString("sip:001555123456@domain.com"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:0049721123456@domain.com"));

            // These repeat the first test's formatting cases inside a SIP URI and expect the same
            // results.
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:+49 (0) 721123456@domain.com"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:+49 (0) (721) 1234-56@domain.com"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:+0049721123456@domain.com"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:+0049 (721) 123456@domain.com"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:+0049 (0721) 123456@domain.com"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:+49 (0) 721123456@domain.com"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:+49 (0) (721) 1234-56@domain.com"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:+49.721.1234-56@domain.com"));
            Assert.AreEqual("+49721123456", phoneNumberConverterService.CleanAndFixDialString("sip:(0721) 1234 - 56@domain.com"));
            // The unmatched bracket case also survives URI stripping and gives +4972115104215.
            Assert.AreEqual("+4972115104215", phoneNumberConverterService.CleanAndFixDialString("sip:+49) (0721) 151042-15@domain.com"));
        }
    }
}
