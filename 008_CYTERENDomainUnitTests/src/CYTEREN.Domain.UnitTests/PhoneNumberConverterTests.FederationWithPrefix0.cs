/*
 * Tests for PhoneNumberConverterService that build it with a leading dial digit, an area code and
 * a country code, register internal number ranges and service-number patterns, and then check what
 * CleanAndFixDialString returns. Every test keeps the same order: construct, add ranges, call
 * SetServiceNumbers, then assert. Each input is checked under EventLog and Registry. Inside this
 * class these names resolve to the nested PhoneNumberSource constants, not the aliased enum, so
 * two enum members are exercised. The asserts fix three outcomes: short or in-range strings come
 * back unchanged, service numbers come back bare, and local, national and international forms come
 * back as "+" followed by country and area digits.
 */
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Call.Phone;
using CYTEREN.Domain.Services.Rest.Interfaces;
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
        private static partial class PhoneNumberSource { public const Source EventLog = Source.IsUciCallerId, Registry = Source.IsFromAddressbook; }

        /// <summary>
        /// Uses "9" as first argument, with ranges under leading digits "0" and "1". Every expected
        /// value here is identical to the ViceVersa test below, which only swaps the boolean flags
        /// of the two ranges.
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWithPublicAccessprefix9FederationWithPrefix0()
        {
            // How the asserts use the arguments: "9" is the digit dropped from the front of
            // EventLog inputs, "721" is put before a local number, and "49" follows the "+" of
            // each international result. The boolean and the four nulls are the same in every test
            // here.
            var sut = new PhoneNumberConverterService("9", "721", "49", false,
                null, null, null, null);

            // With the range added next, the asserts test the strings formed by a leading digit
            // plus a bound, e.g. "0"+"10" = "010" and "1"+"99" = "199", and expect each back
            // unchanged.
            sut.AddInternalNumberRange("0", "10", "99", false);
            sut.AddInternalNumberRange("1", "10", "99", true);
            // "111", asserted below, matches none of these patterns, so its unchanged result is
            // not due to a service match.
            var serviceNumbers = new List<string>
            {
                "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110"
            };
            sut.SetServiceNumbers(serviceNumbers);

            // "112" matches the "112" pattern and is expected back bare from both sources, with
            // neither area nor country code added.
            Assert.AreEqual("112", sut.CleanAndFixDialString("112", PhoneNumberSource.EventLog));
            Assert.AreEqual("112", sut.CleanAndFixDialString("112", PhoneNumberSource.Registry));
            // The EventLog input carries the extra leading "9": "9112" drops that digit and yields
            // "112". No Registry input with that digit is asserted.
            Assert.AreEqual("112", sut.CleanAndFixDialString("9112", PhoneNumberSource.EventLog));

            // Two-digit inputs come back unchanged from both sources. For EventLog "99" this means
            // the leading "9" is not removed, unlike in "99550123" further down.
            Assert.AreEqual("10", sut.CleanAndFixDialString("10", PhoneNumberSource.EventLog));
            Assert.AreEqual("10", sut.CleanAndFixDialString("10", PhoneNumberSource.Registry));
            Assert.AreEqual("99", sut.CleanAndFixDialString("99", PhoneNumberSource.EventLog));
            Assert.AreEqual("99", sut.CleanAndFixDialString("99", PhoneNumberSource.Registry));
            // "010" and "099" start with "0" yet stay whole. A leading zero here is not read as
            // the start of a national number the way "02419550123" is below.
            Assert.AreEqual("010", sut.CleanAndFixDialString("010", PhoneNumberSource.EventLog));
            Assert.AreEqual("010", sut.CleanAndFixDialString("010", PhoneNumberSource.Registry));
            Assert.AreEqual("099", sut.CleanAndFixDialString("099", PhoneNumberSource.EventLog));
            Assert.AreEqual("099", sut.CleanAndFixDialString("099", PhoneNumberSource.Registry));
            // "111", "150" and "199" lie in the range under leading digit "1" and likewise stay
            // unchanged.
            Assert.AreEqual("111", sut.CleanAndFixDialString("111", PhoneNumberSource.EventLog));
            Assert.AreEqual("111", sut.CleanAndFixDialString("111", PhoneNumberSource.Registry));
            Assert.AreEqual("150", sut.CleanAndFixDialString("150", PhoneNumberSource.EventLog));
            Assert.AreEqual("150", sut.CleanAndFixDialString("150", PhoneNumberSource.Registry));
            Assert.AreEqual("199", sut.CleanAndFixDialString("199", PhoneNumberSource.EventLog));
            Assert.AreEqual("199", sut.CleanAndFixDialString("199", PhoneNumberSource.Registry));

            // Trace: EventLog "99550123" loses its leading "9" to give "9550123", the same digits
            // as the Registry input on the next line. Both become "+" + "49" + "721" + "9550123".
            Assert.AreEqual("+497219550123", sut.CleanAndFixDialString("99550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+497219550123", sut.CleanAndFixDialString("9550123", PhoneNumberSource.Registry));
            // National form: EventLog "902419550123" drops the "9", leaving "02419550123". Its
            // leading "0" gives way to "+49", so the area digits come from the input and "721" is
            // not inserted.
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("902419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("02419550123", PhoneNumberSource.Registry));
            // "900492419550123" drops the "9". The "00" that opens the remaining "00492419550123"
            // becomes "+", so the result matches the Registry case below.
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("900492419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("00492419550123", PhoneNumberSource.Registry));
            // A number already in "+" form is expected back unchanged from both sources.
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("+492419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("+492419550123", PhoneNumberSource.Registry));
        }


        /// <summary>
        /// Same setup and asserts as the test above, but the boolean flags of the two ranges are
        /// swapped. Each result here must therefore not depend on which range carries true.
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWithPublicAccessPrefix9FederationWithPrefix0ViceVersa()
        {
            var sut = new PhoneNumberConverterService("9", "721", "49", false,
                                                      null, null, null, null);

            sut.AddInternalNumberRange("1", "10", "99", false);
            sut.AddInternalNumberRange("0", "10", "99", true);
            var serviceNumbers = new List<string>
            {
                "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110"
            };
            sut.SetServiceNumbers(serviceNumbers);

            Assert.AreEqual("112", sut.CleanAndFixDialString("112", PhoneNumberSource.EventLog));
            Assert.AreEqual("112", sut.CleanAndFixDialString("112", PhoneNumberSource.Registry));
            Assert.AreEqual("112", sut.CleanAndFixDialString("9112", PhoneNumberSource.EventLog));

            Assert.AreEqual("10", sut.CleanAndFixDialString("10", PhoneNumberSource.EventLog));
            Assert.AreEqual("10", sut.CleanAndFixDialString("10", PhoneNumberSource.Registry));
            Assert.AreEqual("99", sut.CleanAndFixDialString("99", PhoneNumberSource.EventLog));
            Assert.AreEqual("99", sut.CleanAndFixDialString("99", PhoneNumberSource.Registry));
            Assert.AreEqual("010", sut.CleanAndFixDialString("010", PhoneNumberSource.EventLog));
            Assert.AreEqual("010", sut.CleanAndFixDialString("010", PhoneNumberSource.Registry));
            Assert.AreEqual("099", sut.CleanAndFixDialString("099", PhoneNumberSource.EventLog));
            Assert.AreEqual("099", sut.CleanAndFixDialString("099", PhoneNumberSource.Registry));
            Assert.AreEqual("111", sut.CleanAndFixDialString("111", PhoneNumberSource.EventLog));
            Assert.AreEqual("111", sut.CleanAndFixDialString("111", PhoneNumberSource.Registry));
            Assert.AreEqual("150", sut.CleanAndFixDialString("150", PhoneNumberSource.EventLog));
            Assert.AreEqual("150", sut.CleanAndFixDialString("150", PhoneNumberSource.Registry));
            Assert.AreEqual("199", sut.CleanAndFixDialString("199", PhoneNumberSource.EventLog));
            Assert.AreEqual("199", sut.CleanAndFixDialString("199", PhoneNumberSource.Registry));

            Assert.AreEqual("+497219550123", sut.CleanAndFixDialString("99550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+497219550123", sut.CleanAndFixDialString("9550123", PhoneNumberSource.Registry));
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("902419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("02419550123", PhoneNumberSource.Registry));
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("900492419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("00492419550123", PhoneNumberSource.Registry));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("+492419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("+492419550123", PhoneNumberSource.Registry));
        }

        /// <summary>
        /// Uses "0" as first argument, the same digit that opens national numbers and leads one of
        /// the ranges. The asserts show which inputs lose that digit and which keep it.
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWithPublicAccessprefix0FederationWithPrefix0()
        {
            // Only the first argument differs from the tests above, and the expected results are
            // the same as theirs; only the EventLog inputs change.
            var sut = new PhoneNumberConverterService("0", "721", "49", false,
                                                      null, null, null, null);

            sut.AddInternalNumberRange("0", "10", "99", false);
            sut.AddInternalNumberRange("1", "10", "99", true);
            var serviceNumbers = new List<string>
            {
                "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110"
            };
            sut.SetServiceNumbers(serviceNumbers);

            Assert.AreEqual("112", sut.CleanAndFixDialString("112", PhoneNumberSource.EventLog));
            Assert.AreEqual("112", sut.CleanAndFixDialString("112", PhoneNumberSource.Registry));
            // EventLog "0112" loses its leading "0" and gives the bare service number "112".
            Assert.AreEqual("112", sut.CleanAndFixDialString("0112", PhoneNumberSource.EventLog));

            Assert.AreEqual("10", sut.CleanAndFixDialString("10", PhoneNumberSource.EventLog));
            Assert.AreEqual("10", sut.CleanAndFixDialString("10", PhoneNumberSource.Registry));
            Assert.AreEqual("99", sut.CleanAndFixDialString("99", PhoneNumberSource.EventLog));
            Assert.AreEqual("99", sut.CleanAndFixDialString("99", PhoneNumberSource.Registry));
            // Even with "0" as first argument, EventLog "010" and "099" are expected whole rather
            // than shortened to "10" and "99"; they are the strings of the range under "0".
            Assert.AreEqual("010", sut.CleanAndFixDialString("010", PhoneNumberSource.EventLog));
            Assert.AreEqual("010", sut.CleanAndFixDialString("010", PhoneNumberSource.Registry));
            Assert.AreEqual("099", sut.CleanAndFixDialString("099", PhoneNumberSource.EventLog));
            Assert.AreEqual("099", sut.CleanAndFixDialString("099", PhoneNumberSource.Registry));
            Assert.AreEqual("111", sut.CleanAndFixDialString("111", PhoneNumberSource.EventLog));
            Assert.AreEqual("111", sut.CleanAndFixDialString("111", PhoneNumberSource.Registry));
            Assert.AreEqual("150", sut.CleanAndFixDialString("150", PhoneNumberSource.EventLog));
            Assert.AreEqual("150", sut.CleanAndFixDialString("150", PhoneNumberSource.Registry));
            Assert.AreEqual("199", sut.CleanAndFixDialString("199", PhoneNumberSource.EventLog));
            Assert.AreEqual("199", sut.CleanAndFixDialString("199", PhoneNumberSource.Registry));

            // Trace: EventLog "09550123" drops the "0" to "9550123", which becomes "+49" + "721" +
            // "9550123", the same as the Registry input.
            Assert.AreEqual("+497219550123", sut.CleanAndFixDialString("09550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+497219550123", sut.CleanAndFixDialString("9550123", PhoneNumberSource.Registry));
            // "002419550123" loses exactly one "0", leaving the national form "02419550123" that
            // the Registry case passes directly.
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("002419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("02419550123", PhoneNumberSource.Registry));
            // "000492419550123" loses one "0" to leave "00492419550123". Its "00" then becomes
            // "+", giving "+492419550123".
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("000492419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("00492419550123", PhoneNumberSource.Registry));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("+492419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("+492419550123", PhoneNumberSource.Registry));
        }


        /// <summary>
        /// Prefix "0" with the range flags swapped, as in the earlier ViceVersa test. Every
        /// expected value matches the test above.
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWithPublicAccessPrefix0FederationWithPrefix0ViceVersa()
        {
            var sut = new PhoneNumberConverterService("0", "721", "49", false,
                                                      null, null, null, null);

            sut.AddInternalNumberRange("1", "10", "99", false);
            sut.AddInternalNumberRange("0", "10", "99", true);
            var serviceNumbers = new List<string>
            {
                "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110"
            };
            sut.SetServiceNumbers(serviceNumbers);

            Assert.AreEqual("112", sut.CleanAndFixDialString("112", PhoneNumberSource.EventLog));
            Assert.AreEqual("112", sut.CleanAndFixDialString("112", PhoneNumberSource.Registry));
            Assert.AreEqual("112", sut.CleanAndFixDialString("0112", PhoneNumberSource.EventLog));

            Assert.AreEqual("10", sut.CleanAndFixDialString("10", PhoneNumberSource.EventLog));
            Assert.AreEqual("10", sut.CleanAndFixDialString("10", PhoneNumberSource.Registry));
            Assert.AreEqual("99", sut.CleanAndFixDialString("99", PhoneNumberSource.EventLog));
            Assert.AreEqual("99", sut.CleanAndFixDialString("99", PhoneNumberSource.Registry));
            // "010" and "099" again stay whole, now that the range under "0" is the one added with
            // true.
            Assert.AreEqual("010", sut.CleanAndFixDialString("010", PhoneNumberSource.EventLog));
            Assert.AreEqual("010", sut.CleanAndFixDialString("010", PhoneNumberSource.Registry));
            Assert.AreEqual("099", sut.CleanAndFixDialString("099", PhoneNumberSource.EventLog));
            Assert.AreEqual("099", sut.CleanAndFixDialString("099", PhoneNumberSource.Registry));
            Assert.AreEqual("111", sut.CleanAndFixDialString("111", PhoneNumberSource.EventLog));
            Assert.AreEqual("111", sut.CleanAndFixDialString("111", PhoneNumberSource.Registry));
            Assert.AreEqual("150", sut.CleanAndFixDialString("150", PhoneNumberSource.EventLog));
            Assert.AreEqual("150", sut.CleanAndFixDialString("150", PhoneNumberSource.Registry));
            Assert.AreEqual("199", sut.CleanAndFixDialString("199", PhoneNumberSource.EventLog));
            Assert.AreEqual("199", sut.CleanAndFixDialString("199", PhoneNumberSource.Registry));

            Assert.AreEqual("+497219550123", sut.CleanAndFixDialString("09550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+497219550123", sut.CleanAndFixDialString("9550123", PhoneNumberSource.Registry));
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("002419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("02419550123", PhoneNumberSource.Registry));
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("000492419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("00492419550123", PhoneNumberSource.Registry));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("+492419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("+492419550123", PhoneNumberSource.Registry));
        }

        /// <summary>
        /// Uses an empty first argument and area "641", with ranges under several leading digits.
        /// The asserts use "50" plus 10 to 99 and "5" plus 100 to 999. Their strings "5010"–"5099"
        /// and "5100"–"5999" do not overlap, so each assert below falls under exactly one of them.
        /// </summary>
        [Test]
        public void TestMethodInternalNumberRangeWFederationWithTwoDigitPrefix()
        {
            // With "" as first argument no leading digit is dropped, so EventLog and Registry
            // inputs are identical in every assert of this test.
            var sut = new PhoneNumberConverterService("", "641", "49", false,
                                                      null, null, null, null);

            // The "50" range is added twice, once with each flag value. The asserts expect "5010"
            // to "5099" unchanged either way.
            sut.AddInternalNumberRange("50", "10", "99", false);
            sut.AddInternalNumberRange("50", "10", "99", true);
            // The bound strings "9100" and "9999" are asserted below. They start with "9", but
            // with the empty first argument that digit is not stripped.
            sut.AddInternalNumberRange("9", "100", "999", true);
            // "6200" and "6899", and "3300" and "3899" below are the bound strings of these two
            // ranges.
            sut.AddInternalNumberRange("6", "200", "899", true);
            sut.AddInternalNumberRange("3", "300", "899", true);
            // Shares leading "5" with the "50" range. Its bound strings "5100" and "5999" are
            // asserted after those of the "3" range.
            sut.AddInternalNumberRange("5", "100", "999", true);
            var serviceNumbers = new List<string>
            {
                "116[0-9]*", "118[0-9]*", "11[0,2][0-9]*", "115", "112", "110"
            };
            sut.SetServiceNumbers(serviceNumbers);

            Assert.AreEqual("112", sut.CleanAndFixDialString("112", PhoneNumberSource.EventLog));
            Assert.AreEqual("112", sut.CleanAndFixDialString("112", PhoneNumberSource.Registry));

            // "22" lies between the bounds 10 and 99 but lacks the leading "50", and is still
            // expected unchanged.
            Assert.AreEqual("10", sut.CleanAndFixDialString("10", PhoneNumberSource.EventLog));
            Assert.AreEqual("10", sut.CleanAndFixDialString("10", PhoneNumberSource.Registry));
            Assert.AreEqual("22", sut.CleanAndFixDialString("22", PhoneNumberSource.EventLog));
            Assert.AreEqual("22", sut.CleanAndFixDialString("22", PhoneNumberSource.Registry));
            Assert.AreEqual("99", sut.CleanAndFixDialString("99", PhoneNumberSource.EventLog));
            Assert.AreEqual("99", sut.CleanAndFixDialString("99", PhoneNumberSource.Registry));

            Assert.AreEqual("5010", sut.CleanAndFixDialString("5010", PhoneNumberSource.EventLog));
            Assert.AreEqual("5010", sut.CleanAndFixDialString("5010", PhoneNumberSource.Registry));
            Assert.AreEqual("5022", sut.CleanAndFixDialString("5022", PhoneNumberSource.EventLog));
            Assert.AreEqual("5022", sut.CleanAndFixDialString("5022", PhoneNumberSource.Registry));
            Assert.AreEqual("5099", sut.CleanAndFixDialString("5099", PhoneNumberSource.EventLog));
            Assert.AreEqual("5099", sut.CleanAndFixDialString("5099", PhoneNumberSource.Registry));

            Assert.AreEqual("9100", sut.CleanAndFixDialString("9100", PhoneNumberSource.EventLog));
            Assert.AreEqual("9100", sut.CleanAndFixDialString("9100", PhoneNumberSource.Registry));
            Assert.AreEqual("9999", sut.CleanAndFixDialString("9999", PhoneNumberSource.EventLog));
            Assert.AreEqual("9999", sut.CleanAndFixDialString("9999", PhoneNumberSource.Registry));

            Assert.AreEqual("6200", sut.CleanAndFixDialString("6200", PhoneNumberSource.EventLog));
            Assert.AreEqual("6200", sut.CleanAndFixDialString("6200", PhoneNumberSource.Registry));
            Assert.AreEqual("6899", sut.CleanAndFixDialString("6899", PhoneNumberSource.EventLog));
            Assert.AreEqual("6899", sut.CleanAndFixDialString("6899", PhoneNumberSource.Registry));

            Assert.AreEqual("3300", sut.CleanAndFixDialString("3300", PhoneNumberSource.EventLog));
            Assert.AreEqual("3300", sut.CleanAndFixDialString("3300", PhoneNumberSource.Registry));
            Assert.AreEqual("3899", sut.CleanAndFixDialString("3899", PhoneNumberSource.EventLog));
            Assert.AreEqual("3899", sut.CleanAndFixDialString("3899", PhoneNumberSource.Registry));

            Assert.AreEqual("5100", sut.CleanAndFixDialString("5100", PhoneNumberSource.EventLog));
            Assert.AreEqual("5100", sut.CleanAndFixDialString("5100", PhoneNumberSource.Registry));
            Assert.AreEqual("5999", sut.CleanAndFixDialString("5999", PhoneNumberSource.EventLog));
            Assert.AreEqual("5999", sut.CleanAndFixDialString("5999", PhoneNumberSource.Registry));

            // "110" and "112" match service patterns, and no range here begins with "1". Both are
            // expected bare.
            Assert.AreEqual("110", sut.CleanAndFixDialString("110", PhoneNumberSource.EventLog));
            Assert.AreEqual("110", sut.CleanAndFixDialString("110", PhoneNumberSource.Registry));
            Assert.AreEqual("112", sut.CleanAndFixDialString("112", PhoneNumberSource.EventLog));
            Assert.AreEqual("112", sut.CleanAndFixDialString("112", PhoneNumberSource.Registry));

            // Seven-digit "9550123" starts with "9" like the range strings "9100"–"9999" but is
            // not one of them. It is expected as "+49" + "641" + "9550123" from both sources.
            Assert.AreEqual("+496419550123", sut.CleanAndFixDialString("9550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+496419550123", sut.CleanAndFixDialString("9550123", PhoneNumberSource.Registry));
            // "02419550123" keeps its own area digits: the "0" gives way to "+49", and "641" is
            // not inserted.
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("02419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("02419550123", PhoneNumberSource.Registry));
            // "00492419550123" from either source turns its "00" into "+". Unlike in the tests
            // with "9" or "0", EventLog carries no extra leading digit here.
            Assert.AreEqual("+492419550123",
                            sut.CleanAndFixDialString("00492419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("00492419550123", PhoneNumberSource.Registry));
            // Input already in "+" form stays unchanged, as in every test of this class.
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("+492419550123", PhoneNumberSource.EventLog));
            Assert.AreEqual("+492419550123",
                sut.CleanAndFixDialString("+492419550123", PhoneNumberSource.Registry));
        }
    }
}
