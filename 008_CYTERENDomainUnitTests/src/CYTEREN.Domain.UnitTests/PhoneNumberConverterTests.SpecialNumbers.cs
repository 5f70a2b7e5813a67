/*
 * NUnit tests that pin down how PhoneNumberConverterService turns raw dial strings into internal,
 * service, local, national or international numbers. Each test builds its own service from a
 * prefix, an area code and a country code with null dependencies. It then registers internal
 * number ranges and, where needed, service number patterns before asserting results; these
 * registrations and the CountryCode and AreaCode setters must come before the conversion calls
 * they affect. CleanAndFixDialString leaves internal and service numbers as given, rewrites
 * external ones to the +country form and returns an empty string for invalid input,
 * ConvertPhoneNumber renders a chosen format, and the static helpers for emergency numbers and
 * prefix cleanup are checked on their own.
 */
namespace CYTEREN.Domain.UnitTests
{
    using NUnit.Framework;
    using CYTEREN.Domain.Models.Phone;
    using CYTEREN.Domain.Services.Call.Phone.Models;
    using CYTEREN.Domain.Services.Events.Interfaces;
    using CYTEREN.Domain.Services.Call.Phone;
    using CYTEREN.Domain.Services.Rest.Interfaces;
    using System.Collections.Generic;
    using Format = CYTEREN.Domain.Services.Call.Phone.Models.PhoneNumberFormat;
    using Source = CYTEREN.Domain.Services.Call.Phone.Models.PhoneNumberSource;

    public partial class PhoneNumberConverterTests
    {
        // source and format names of this test generation, mapped to the main version's members that behave alike
        private static partial class PhoneNumberSource { public const Source WEB_SEAMLESS = Source.IsUserInput, REST = Source.IsFromCRM, TAPI_REST = Source.IsFromTapi; }
        /// <summary>
        /// Being nested, these classes hide the enums of the same name inside this test class, so
        /// PhoneNumberSource.REST or PhoneNumberFormat.E164 in the tests resolve to these
        /// constants, and the real enums are reached through the Source and Format aliases. E164
        /// maps to International, which the TAPI test expects to render with a 00 prefix, e.g.
        /// 0049721123456, while CANONICAL gives +49721123456.
        /// </summary>
        private static class PhoneNumberFormat { public const Format CANONICAL = Format.Canonical, E164 = Format.International, NATIONAL = Format.National; }

        /// <summary>
        /// Six ranges are registered under prefixes of one or two digits. Every in-range number,
        /// written with its prefix, must come back unchanged from both the user input and the CRM
        /// source, whereas numbers outside all ranges gain country and area code.
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWFederationWithTwoDigitPrefixViceVersa()
        {
            // Area code 641 and country code 49 give the +49641 seen in the results below; each
            // interface dependency and the last string argument are null, being defaults of
            // reference types.
            var target = new PhoneNumberConverterService("", "641", "49", false, default(IEventService), default(IRestUsersService), default(IRestPhoneNumbersService), default(string));

            // Prefix 3 with bounds 300 to 899 is registered with both values of the last flag;
            // 3300 and 3899 below are its bounds written with the prefix, and 444 lies inside the
            // bounds without it.
            target.AddInternalNumberRange("3", "300", "899", false);
            target.AddInternalNumberRange("3", "300", "899", true);
            // Prefix 50 with range 10 to 99 covers 5010 to 5099; those numbers also start with the
            // one-digit prefix 5, whose range 100 to 999 is registered last, and the asserts below
            // still expect 5010, 5022 and 5099 unchanged.
            target.AddInternalNumberRange("50", "10", "99", true);
            target.AddInternalNumberRange("9", "100", "999", true);
            target.AddInternalNumberRange("6", "200", "899", true);
            target.AddInternalNumberRange("5", "100", "999", true);

            // The entries are patterns rather than plain numbers: 116[0-9]* stands for 116
            // followed by any number of digits, while 115, 112 and 110 are literal.
            var serviceNumbers = new List<string>
            {
                "116[0-9]*",
                "118[0-9]*",
                "11[0,2][0-9]*",
                "115",
                "112",
                "110",
            };

            target.SetServiceNumbers(serviceNumbers);

            Assert.AreEqual("112", target.CleanAndFixDialString("112", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("112", target.CleanAndFixDialString("112", PhoneNumberSource.REST));

            Assert.AreEqual("300", target.CleanAndFixDialString("300", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("300", target.CleanAndFixDialString("300", PhoneNumberSource.REST));

            Assert.AreEqual("444", target.CleanAndFixDialString("444", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("444", target.CleanAndFixDialString("444", PhoneNumberSource.REST));

            Assert.AreEqual("899", target.CleanAndFixDialString("899", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("899", target.CleanAndFixDialString("899", PhoneNumberSource.REST));

            // Prefix 9 with bounds 100 and 999 makes 9100 and 9999 internal; 9107764 further down
            // also starts with 9 but is longer and is treated as an external local number.
            Assert.AreEqual("9100", target.CleanAndFixDialString("9100", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("9100", target.CleanAndFixDialString("9100", PhoneNumberSource.REST));

            Assert.AreEqual("9999", target.CleanAndFixDialString("9999", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("9999", target.CleanAndFixDialString("9999", PhoneNumberSource.REST));

            Assert.AreEqual("6200", target.CleanAndFixDialString("6200", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("6200", target.CleanAndFixDialString("6200", PhoneNumberSource.REST));

            Assert.AreEqual("6899", target.CleanAndFixDialString("6899", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("6899", target.CleanAndFixDialString("6899", PhoneNumberSource.REST));

            Assert.AreEqual("3300", target.CleanAndFixDialString("3300", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("3300", target.CleanAndFixDialString("3300", PhoneNumberSource.REST));

            Assert.AreEqual("3899", target.CleanAndFixDialString("3899", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("3899", target.CleanAndFixDialString("3899", PhoneNumberSource.REST));

            Assert.AreEqual("5100", target.CleanAndFixDialString("5100", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("5100", target.CleanAndFixDialString("5100", PhoneNumberSource.REST));

            Assert.AreEqual("5999", target.CleanAndFixDialString("5999", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("5999", target.CleanAndFixDialString("5999", PhoneNumberSource.REST));

            Assert.AreEqual("5010", target.CleanAndFixDialString("5010", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("5010", target.CleanAndFixDialString("5010", PhoneNumberSource.REST));

            Assert.AreEqual("5022", target.CleanAndFixDialString("5022", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("5022", target.CleanAndFixDialString("5022", PhoneNumberSource.REST));

            Assert.AreEqual("5099", target.CleanAndFixDialString("5099", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("5099", target.CleanAndFixDialString("5099", PhoneNumberSource.REST));

            Assert.AreEqual("110", target.CleanAndFixDialString("110", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("110", target.CleanAndFixDialString("110", PhoneNumberSource.REST));

            Assert.AreEqual("112", target.CleanAndFixDialString("112", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("112", target.CleanAndFixDialString("112", PhoneNumberSource.REST));

            // 9107764 fits no range, so it is taken as a local number and gets country 49 and area
            // 641: +49 641 9107764.
            Assert.AreEqual("+496419107764", target.CleanAndFixDialString("9107764", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("+496419107764", target.CleanAndFixDialString("9107764", PhoneNumberSource.REST));

            // A leading 0 marks a national number carrying its own area code, so 02419107764 keeps
            // 241 instead of getting 641.
            Assert.AreEqual("+492419107764", target.CleanAndFixDialString("02419107764", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("+492419107764", target.CleanAndFixDialString("02419107764", PhoneNumberSource.REST));

            // The 00 international prefix is replaced by +, and an already canonical number passes
            // through unchanged.
            Assert.AreEqual("+492419107764", target.CleanAndFixDialString("00492419107764", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("+492419107764", target.CleanAndFixDialString("00492419107764", PhoneNumberSource.REST));

            Assert.AreEqual("+492419107764", target.CleanAndFixDialString("+492419107764", PhoneNumberSource.WEB_SEAMLESS));
            Assert.AreEqual("+492419107764", target.CleanAndFixDialString("+492419107764", PhoneNumberSource.REST));
        }

        [Test]
        public void TestMethodDialUserInOtherCountry()
        {
            // Here the first constructor argument is "0", and the expectations below treat one
            // leading 0 as that prefix before the rest is interpreted.
            var target = new PhoneNumberConverterService("0", "721", "49", false, default(IEventService), default(IRestUsersService), default(IRestPhoneNumbersService), default(string));

            target.AddInternalNumberRange(string.Empty, "10", "99", false);

            // Setting CountryCode and AreaCode after construction replaces the 49 and 721 given to
            // the constructor for all later conversions.
            target.CountryCode = "41";
            target.AreaCode = "231";

            // 0123456 loses the leading 0, leaving the local 123456, which gets the new country
            // and area: +41 231 123456.
            Assert.AreEqual("+41231123456", target.CleanAndFixDialString("0123456", PhoneNumberSource.WEB_SEAMLESS));
            // 00721123456 loses one 0, leaving the national 0721123456, so area 721 is kept but
            // the country becomes 41: +41 721 123456.
            Assert.AreEqual("+41721123456", target.CleanAndFixDialString("00721123456", PhoneNumberSource.WEB_SEAMLESS));
        }

        [Test]
        public void TestMethodDialUserInOtherCountryWithoutAreaCode()
        {
            var target = new PhoneNumberConverterService("0", "721", "49", false, default(IEventService), default(IRestUsersService), default(IRestPhoneNumbersService), default(string));

            target.AddInternalNumberRange(string.Empty, "10", "99", false);

            target.CountryCode = "33";
            target.AreaCode = string.Empty;

            // With an empty area code only the country code is put in front: 0123456789 drops its
            // leading 0 and becomes +33 123456789.
            Assert.AreEqual("+33123456789", target.CleanAndFixDialString("0123456789", PhoneNumberSource.WEB_SEAMLESS));
        }

        [Test]
        public void TestMethodDefaultEmergencyNumbers()
        {
            var target = new PhoneNumberConverterService("", "721", "49", false, default(IEventService), default(IRestUsersService), default(IRestPhoneNumbersService), default(string));
            target.AddInternalNumberRange(string.Empty, "100", "999", false);

            // IsEmergencyNumber is static and returns true for 110 and 112 although no service
            // numbers were set on any instance.
            Assert.IsTrue(PhoneNumberConverterService.IsEmergencyNumber("110"));
            Assert.IsTrue(PhoneNumberConverterService.IsEmergencyNumber("112"));

            // Null and empty input give false, and the comparison covers the whole string, so 110
            // at the start, end or middle of a longer number does not count.
            Assert.IsFalse(PhoneNumberConverterService.IsEmergencyNumber(null));
            Assert.IsFalse(PhoneNumberConverterService.IsEmergencyNumber(string.Empty));
            Assert.IsFalse(PhoneNumberConverterService.IsEmergencyNumber("123"));
            Assert.IsFalse(PhoneNumberConverterService.IsEmergencyNumber("110123"));
            Assert.IsFalse(PhoneNumberConverterService.IsEmergencyNumber("123110"));
            Assert.IsFalse(PhoneNumberConverterService.IsEmergencyNumber("123110123"));
        }

        [Test]
        public void TestMethodServiceNumbers()
        {
            var target = new PhoneNumberConverterService("", "721", "49", false, default(IEventService), default(IRestUsersService), default(IRestPhoneNumbersService), default(string));
            target.AddInternalNumberRange(string.Empty, "100", "999", false);

            target.SetServiceNumbers(new List<string>
            {
                "116[0-9]*",
                "118[0-9]*",
                "11[0,2][0-9]*",
                "115",
                "112",
                "110",
            });

            // 110, 112 and 115 match literal patterns, and 1180 and 1180111 match 118 followed by
            // any digits.
            Assert.IsTrue(target.IsServiceNumber("110"));
            Assert.IsTrue(target.IsServiceNumber("112"));
            Assert.IsTrue(target.IsServiceNumber("115"));

            Assert.IsTrue(target.IsServiceNumber("1180"));
            Assert.IsTrue(target.IsServiceNumber("1180111"));
            // The false result for 01180 shows a pattern only matches from the first character,
            // not anywhere inside the string.
            Assert.IsFalse(target.IsServiceNumber("01180"));
        }

        [Test]
        public void TestMethodCleanBadCanonicalPrefix()
        {
            var target = new PhoneNumberConverterService("", "721", "49", false, default(IEventService), default(IRestUsersService), default(IRestPhoneNumbersService), default(string));
            target.AddInternalNumberRange(string.Empty, "100", "999", false);

            // A number already in + form is left as it is.
            var phoneNumber = "+49721123456";
            PhoneNumberConverterService.CleanBadCanonicalPrefix(ref phoneNumber);
            Assert.AreEqual("+49721123456", phoneNumber);

            // A 0 in front of the + is dropped.
            phoneNumber = "0+49721123456";
            PhoneNumberConverterService.CleanBadCanonicalPrefix(ref phoneNumber);
            Assert.AreEqual("+49721123456", phoneNumber);

            // A 00 directly after the + is dropped as well, turning 0+0049721123456 into
            // +49721123456.
            phoneNumber = "0+0049721123456";
            PhoneNumberConverterService.CleanBadCanonicalPrefix(ref phoneNumber);
            Assert.AreEqual("+49721123456", phoneNumber);

            // A single 0 after the + is kept, so only the part before the + is removed:
            // 0+049721123456 becomes +049721123456.
            phoneNumber = "0+049721123456";
            PhoneNumberConverterService.CleanBadCanonicalPrefix(ref phoneNumber);
            Assert.AreEqual("+049721123456", phoneNumber);
        }

        [Test]
        public void TestMethodCleanObsoleteZero()
        {
            var target = new PhoneNumberConverterService("", "721", "49", false, default(IEventService), default(IRestUsersService), default(IRestPhoneNumbersService), default(string));
            target.AddInternalNumberRange(string.Empty, "100", "999", false);

            // The 0 following country code 49 is removed: 490721123456 becomes 49721123456.
            var phoneNumber = "490721123456";
            PhoneNumberConverterService.CleanCountryCodeWithObsoleteTrailingZero(ref phoneNumber);
            Assert.AreEqual("49721123456", phoneNumber);

            // An opening parenthesis between 49 and that 0 is removed together with the 0; both
            // cases here use country code 49.
            phoneNumber = "49(0721123456";
            PhoneNumberConverterService.CleanCountryCodeWithObsoleteTrailingZero(ref phoneNumber);
            Assert.AreEqual("49721123456", phoneNumber);
        }

        [Test]
        public void TestMethodCleanInvalidDialStrings()
        {
            var target = new PhoneNumberConverterService("", "721", "49", false, default(IEventService), default(IRestUsersService), default(IRestPhoneNumbersService), default(string));
            target.AddInternalNumberRange(string.Empty, "100", "999", false);

            // Input with letters, umlauts or free text yields an empty string rather than the
            // digits it contains; the sentence holding 00497212 shows digits are not pulled out of
            // text.
            Assert.AreEqual(string.Empty, target.CleanAndFixDialString("https://support.example/forum/thread/11077-ucc-client-in-den-nachrichten/?postID=67698#post67698", PhoneNumberSource.REST));
            Assert.AreEqual(string.Empty, target.CleanAndFixDialString("bqwllStrgpTcU4", PhoneNumberSource.REST));
            Assert.AreEqual(string.Empty, target.CleanAndFixDialString("Anruf an ---, Telefonnummer 00497212 am Mittwoch, 1. März 2023 17:29", PhoneNumberSource.REST));
            Assert.AreEqual(string.Empty, target.CleanAndFixDialString("ä123ö", PhoneNumberSource.REST));

            // Trailing ? or ! and an amount with a comma and currency sign are rejected whole, so
            // 1234? does not become 1234.
            Assert.AreEqual(string.Empty, target.CleanAndFixDialString("1234?", PhoneNumberSource.REST));
            Assert.AreEqual(string.Empty, target.CleanAndFixDialString("1234!", PhoneNumberSource.REST));
            Assert.AreEqual(string.Empty, target.CleanAndFixDialString("42,00 €", PhoneNumberSource.REST));
        }

        [Test]
        public void TestMethodCallerIdForTapi()
        {
            var target = new PhoneNumberConverterService("", "721", "49", false, default(IEventService), default(IRestUsersService), default(IRestPhoneNumbersService), default(string));
            // Range 100 to 999 makes 123 internal, and 110 lies in it too, so both come back
            // unchanged in all three formats.
            target.AddInternalNumberRange(string.Empty, "100", "999", false);

            // Internal Number
            Assert.AreEqual("123", target.ConvertPhoneNumber("123", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.CANONICAL));
            Assert.AreEqual("123", target.ConvertPhoneNumber("123", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.E164));
            Assert.AreEqual("123", target.ConvertPhoneNumber("123", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.NATIONAL));

            // Service Number
            Assert.AreEqual("110", target.ConvertPhoneNumber("110", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.CANONICAL));
            Assert.AreEqual("110", target.ConvertPhoneNumber("110", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.E164));
            Assert.AreEqual("110", target.ConvertPhoneNumber("110", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.NATIONAL));

            // National in area prefix
            Assert.AreEqual("+49721123456", target.ConvertPhoneNumber("123456", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.CANONICAL));
            // For the local 123456 the international format writes the + as 00, giving
            // 0049721123456, and the national format puts a 0 before area 721.
            Assert.AreEqual("0049721123456", target.ConvertPhoneNumber("123456", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.E164));
            Assert.AreEqual("0721123456", target.ConvertPhoneNumber("123456", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.NATIONAL));

            // National prefix + area prefix
            Assert.AreEqual("+49721123456", target.ConvertPhoneNumber("0721123456", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.CANONICAL));
            Assert.AreEqual("0049721123456", target.ConvertPhoneNumber("0721123456", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.E164));
            Assert.AreEqual("0721123456", target.ConvertPhoneNumber("0721123456", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.NATIONAL));

            // Foreign area prefix
            Assert.AreEqual("+49231123456", target.ConvertPhoneNumber("0231123456", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.CANONICAL));
            // A different area code after the 0 is kept and not replaced by 721.
            Assert.AreEqual("0049231123456", target.ConvertPhoneNumber("0231123456", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.E164));
            Assert.AreEqual("0231123456", target.ConvertPhoneNumber("0231123456", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.NATIONAL));

            // National international prefix
            Assert.AreEqual("+49721123456", target.ConvertPhoneNumber("0049721123456", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.CANONICAL));
            // 0049 with the own country code turns into the national 0721123456 in national
            // format.
            Assert.AreEqual("0049721123456", target.ConvertPhoneNumber("0049721123456", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.E164));
            Assert.AreEqual("0721123456", target.ConvertPhoneNumber("0049721123456", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.NATIONAL));

            // Trunk Foreign
            Assert.AreEqual("+4414329275", target.ConvertPhoneNumber("004414329275", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.CANONICAL));
            Assert.AreEqual("004414329275", target.ConvertPhoneNumber("004414329275", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.E164));
            // For the foreign country code 44 the national format keeps the 00 international form,
            // the same as E164.
            Assert.AreEqual("004414329275", target.ConvertPhoneNumber("004414329275", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.NATIONAL));

            // Input already in + form gives the same results as its 00 form.
            Assert.AreEqual("+4414329275", target.ConvertPhoneNumber("+4414329275", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.CANONICAL));
            Assert.AreEqual("004414329275", target.ConvertPhoneNumber("+4414329275", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.E164));
            Assert.AreEqual("004414329275", target.ConvertPhoneNumber("+4414329275", PhoneNumberSource.TAPI_REST, PhoneNumberFormat.NATIONAL));
        }
    }
}
