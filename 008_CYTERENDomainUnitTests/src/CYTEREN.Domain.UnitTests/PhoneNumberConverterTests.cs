/*
 * NUnit tests fix how PhoneNumberConverterService turns raw dial strings and incoming caller IDs
 * into normalized numbers. Each test builds a fresh service from three strings. The expected
 * results show these acting as the public access prefix, the local area code and the country code.
 * Most tests also register an internal number range. CleanAndFixDialString is checked for one
 * cleaned dial string, while ConvertPhoneNumber is checked for three out values: a short form, a
 * national form and an E.164 form. No test reuses a service from another, so each assertion
 * depends only on the setup at the top of its own method.
 */
using NUnit.Framework;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Call.Phone;
using Source = CYTEREN.Domain.Services.Call.Phone.Models.PhoneNumberSource;

namespace CYTEREN.Domain.UnitTests;

public partial class PhoneNumberConverterTests
{
    // source names of this test generation, mapped to the main version's members that behave alike
    private static partial class PhoneNumberSource
    {
        /// <summary>
        /// Member lookup finds this nested class before the imported type of the same name, so
        /// every PhoneNumberSource.X in the tests reads one of these constants. SipUri,
        /// SipUriOrPhoneNumber, PhoneNumber and FeatureKey all send Source.IsUserInput. Invalid and
        /// Extension both send Source.IsUciCallerId. Two calls that differ only in which of these
        /// names they use therefore pass the same value.
        /// </summary>
        public const Source SipUri = Source.IsUserInput, SipUriOrPhoneNumber = Source.IsUserInput, PhoneNumber = Source.IsUserInput,
            FeatureKey = Source.IsUserInput, Invalid = Source.IsUciCallerId, Extension = Source.IsUciCallerId;
    }

    [Test]
    public void TestMethodDialSipUrisWithPublicAccessPrefix()
    {
        // Judging by the expected results, these arguments act as public access prefix 0, area
        // code 721 and country code 49.
        var converterService = new PhoneNumberConverterService("0", "721", "49");
        converterService.AddInternalNumberRange("", "100", "999");

        Assert.AreEqual("+1555123456", converterService.CleanAndFixDialString("sip:+1555123456@domain.com", PhoneNumberSource.SipUri));
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:+49721123456@domain.com", PhoneNumberSource.SipUri));

        Assert.AreEqual("+1555123456", converterService.CleanAndFixDialString("sip:+1555123456@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:+49721123456@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));

        Assert.AreEqual("+1555123456",converterService.CleanAndFixDialString("sip:+1555123456", PhoneNumberSource.SipUri));
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:+49721123456", PhoneNumberSource.SipUri));

        Assert.AreEqual("+1555123456",converterService.CleanAndFixDialString("sip:+1555123456", PhoneNumberSource.SipUriOrPhoneNumber));
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:+49721123456", PhoneNumberSource.SipUriOrPhoneNumber));

        // The 0-led national form 0721123456 maps to +49721123456: the leading 0 goes and the
        // configured country code 49 is put in front.
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:0721123456@domain.com", PhoneNumberSource.SipUri));
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:0721123456@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));
        // A leading 00 is read as the international prefix and becomes +. So 001555123456 gives
        // +1555123456 and 0049721123456 gives +49721123456.
        Assert.AreEqual("+1555123456",converterService.CleanAndFixDialString("sip:001555123456@domain.com", PhoneNumberSource.SipUri));
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:0049721123456@domain.com", PhoneNumberSource.SipUri));
        Assert.AreEqual("+1555123456",converterService.CleanAndFixDialString("sip:001555123456@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:0049721123456@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));

        // Spaces, dashes and parentheses are dropped. A bracketed (0) after the country code is
        // removed rather than kept as a digit, so +49 (0) 721123456 gives +49721123456.
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:+49 (0) 721123456@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:+49 (0) (721) 1234-56@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));
        // A + followed by 00 collapses to a single international marker. A leading 0 inside
        // brackets after +0049 is also dropped, as in +0049 (0721) 123456.
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:+0049721123456@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:+0049 (721) 123456@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:+0049 (0721) 123456@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));

        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:+49 (0) 721123456@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:+49 (0) (721) 1234-56@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));
        // Dots act as separators just like spaces and dashes.
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:+49.721.1234-56@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));
        // Brackets and spaced dashes around a 0-led area code still yield the national form, which
        // then gets +49 as in the plain national case.
        Assert.AreEqual("+49721123456",converterService.CleanAndFixDialString("sip:(0721) 1234 - 56@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));
        // An unmatched ) after the country code is tolerated. +49) (0721) 987654-32 gives
        // +4972198765432, with the 0 of (0721) dropped as in the other bracketed cases.
        Assert.AreEqual("+4972198765432",converterService.CleanAndFixDialString("sip:+49) (0721) 987654-32@domain.com", PhoneNumberSource.SipUriOrPhoneNumber));
    }

    /// <summary>
    /// Dial strings that start with a letter come back unchanged, both as user input and as caller
    /// ID, with access prefix 0 configured.
    /// </summary>
    [Test]
    public void TestMethodDialFunctionKeyWithPublicAccessPrefix()
    {
        var converterService = new PhoneNumberConverterService("0", "721", "49");
        converterService.AddInternalNumberRange("", "100", "999");

        Assert.AreEqual("a1234", converterService.CleanAndFixDialString("a1234", PhoneNumberSource.SipUri));
        Assert.AreEqual("e1234", converterService.CleanAndFixDialString("e1234", PhoneNumberSource.SipUri));

        Assert.AreEqual("a1234", converterService.CleanAndFixDialString("a1234", PhoneNumberSource.Invalid));
        Assert.AreEqual("e1234", converterService.CleanAndFixDialString("e1234", PhoneNumberSource.Invalid));
    }

    /// <summary>
    /// Same expectations with the prefix argument empty, so letter-led strings are unaffected by
    /// that setting.
    /// </summary>
    [Test]
    public void TestMethodDialFunctionKeyWithoutPublicAccessPrefix()
    {
        var converterService = new PhoneNumberConverterService("", "721", "49");
        converterService.AddInternalNumberRange("", "100", "999");

        Assert.AreEqual("a1234", converterService.CleanAndFixDialString("a1234", PhoneNumberSource.SipUri));
        Assert.AreEqual("e1234", converterService.CleanAndFixDialString("e1234", PhoneNumberSource.SipUri));

        Assert.AreEqual("a1234", converterService.CleanAndFixDialString("a1234", PhoneNumberSource.Invalid));
        Assert.AreEqual("e1234", converterService.CleanAndFixDialString("e1234", PhoneNumberSource.Invalid));
    }

    /// <summary>
    /// Star codes are expected verbatim. *011 and *071 are not rewritten even though the digits
    /// after the star begin like prefixed numbers, and *8a1015 keeps its letter.
    /// </summary>
    [Test]
    public void TestMethodDialAsteriskCodesWithPublicAccessPrefix()
    {
        var converterService = new PhoneNumberConverterService("0", "721", "49");
        converterService.AddInternalNumberRange("", "100", "999");
        Assert.AreEqual("*2100", converterService.CleanAndFixDialString("*2100", PhoneNumberSource.SipUri));
        Assert.AreEqual("*320003", converterService.CleanAndFixDialString("*320003", PhoneNumberSource.SipUri));
        Assert.AreEqual("*62", converterService.CleanAndFixDialString("*62", PhoneNumberSource.SipUri));
        Assert.AreEqual("*78002", converterService.CleanAndFixDialString("*78002", PhoneNumberSource.SipUri));
        Assert.AreEqual("*77002", converterService.CleanAndFixDialString("*77002", PhoneNumberSource.SipUri));
        Assert.AreEqual("*79", converterService.CleanAndFixDialString("*79", PhoneNumberSource.SipUri));
        Assert.AreEqual("*822", converterService.CleanAndFixDialString("*822", PhoneNumberSource.SipUri));
        Assert.AreEqual("*8", converterService.CleanAndFixDialString("*8", PhoneNumberSource.SipUri));
        Assert.AreEqual("*90007", converterService.CleanAndFixDialString("*90007", PhoneNumberSource.SipUri));
        Assert.AreEqual("*011", converterService.CleanAndFixDialString("*011", PhoneNumberSource.SipUri));
        Assert.AreEqual("*011555", converterService.CleanAndFixDialString("*011555", PhoneNumberSource.SipUri));
        Assert.AreEqual("*071", converterService.CleanAndFixDialString("*071", PhoneNumberSource.SipUri));
        Assert.AreEqual("*091", converterService.CleanAndFixDialString("*091", PhoneNumberSource.SipUri));
        Assert.AreEqual("*8a1015", converterService.CleanAndFixDialString("*8a1015", PhoneNumberSource.SipUri));

        // The same codes under the PhoneNumber name. It maps to IsUserInput just like SipUri, so
        // the expectations match the block above.
        Assert.AreEqual("*2100", converterService.CleanAndFixDialString("*2100", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*320003", converterService.CleanAndFixDialString("*320003", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*62", converterService.CleanAndFixDialString("*62", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*78002", converterService.CleanAndFixDialString("*78002", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*77002", converterService.CleanAndFixDialString("*77002", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*79", converterService.CleanAndFixDialString("*79", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*822", converterService.CleanAndFixDialString("*822", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*8", converterService.CleanAndFixDialString("*8", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*90007", converterService.CleanAndFixDialString("*90007", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*011", converterService.CleanAndFixDialString("*011", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*011555", converterService.CleanAndFixDialString("*011555", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*071", converterService.CleanAndFixDialString("*071", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*091", converterService.CleanAndFixDialString("*091", PhoneNumberSource.PhoneNumber));

        // #, commas and * inside a number stay in place. No prefix or country code is added around
        // them, under each of the four user-input names.
        Assert.AreEqual("1234#5678", converterService.CleanAndFixDialString("1234#5678", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("1234#5678", converterService.CleanAndFixDialString("1234#5678", PhoneNumberSource.SipUriOrPhoneNumber));
        Assert.AreEqual("1234#5678", converterService.CleanAndFixDialString("1234#5678", PhoneNumberSource.SipUri));
        Assert.AreEqual("1234#5678", converterService.CleanAndFixDialString("1234#5678", PhoneNumberSource.FeatureKey));
        Assert.AreEqual("123#4*56,78", converterService.CleanAndFixDialString("123#4*56,78", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("123#4*56,78", converterService.CleanAndFixDialString("123#4*56,78", PhoneNumberSource.SipUriOrPhoneNumber));
        Assert.AreEqual("123#4*56,78", converterService.CleanAndFixDialString("123#4*56,78", PhoneNumberSource.SipUri));
        Assert.AreEqual("123#4*56,78", converterService.CleanAndFixDialString("123#4*56,78", PhoneNumberSource.FeatureKey));
    }

    /// <summary>
    /// Repeats the star-code and separator expectations with an empty prefix argument. The outputs
    /// are identical to those with prefix 0.
    /// </summary>
    [Test]
    public void TestMethodDialAsteriskCodesWithoutPublicAccessPrefix()
    {
        var converterService = new PhoneNumberConverterService("", "721", "49");
        converterService.AddInternalNumberRange("", "100", "999");
        Assert.AreEqual("*2100", converterService.CleanAndFixDialString("*2100", PhoneNumberSource.SipUri));
        Assert.AreEqual("*320003", converterService.CleanAndFixDialString("*320003", PhoneNumberSource.SipUri));
        Assert.AreEqual("*62", converterService.CleanAndFixDialString("*62", PhoneNumberSource.SipUri));
        Assert.AreEqual("*78002", converterService.CleanAndFixDialString("*78002", PhoneNumberSource.SipUri));
        Assert.AreEqual("*77002", converterService.CleanAndFixDialString("*77002", PhoneNumberSource.SipUri));
        Assert.AreEqual("*79", converterService.CleanAndFixDialString("*79", PhoneNumberSource.SipUri));
        Assert.AreEqual("*822", converterService.CleanAndFixDialString("*822", PhoneNumberSource.SipUri));
        Assert.AreEqual("*8", converterService.CleanAndFixDialString("*8", PhoneNumberSource.SipUri));
        Assert.AreEqual("*90007", converterService.CleanAndFixDialString("*90007", PhoneNumberSource.SipUri));
        Assert.AreEqual("*011", converterService.CleanAndFixDialString("*011", PhoneNumberSource.SipUri));
        Assert.AreEqual("*011555", converterService.CleanAndFixDialString("*011555", PhoneNumberSource.SipUri));
        Assert.AreEqual("*071", converterService.CleanAndFixDialString("*071", PhoneNumberSource.SipUri));
        Assert.AreEqual("*091", converterService.CleanAndFixDialString("*091", PhoneNumberSource.SipUri));
        Assert.AreEqual("*8a1015", converterService.CleanAndFixDialString("*8a1015", PhoneNumberSource.SipUri));

        Assert.AreEqual("*2100", converterService.CleanAndFixDialString("*2100", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*320003", converterService.CleanAndFixDialString("*320003", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*62", converterService.CleanAndFixDialString("*62", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*78002", converterService.CleanAndFixDialString("*78002", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*77002", converterService.CleanAndFixDialString("*77002", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*79", converterService.CleanAndFixDialString("*79", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*822", converterService.CleanAndFixDialString("*822", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*8", converterService.CleanAndFixDialString("*8", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*90007", converterService.CleanAndFixDialString("*90007", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*011", converterService.CleanAndFixDialString("*011", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*011555", converterService.CleanAndFixDialString("*011555", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*071", converterService.CleanAndFixDialString("*071", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("*091", converterService.CleanAndFixDialString("*091", PhoneNumberSource.PhoneNumber));

        Assert.AreEqual("1234#5678", converterService.CleanAndFixDialString("1234#5678", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("1234#5678", converterService.CleanAndFixDialString("1234#5678", PhoneNumberSource.SipUriOrPhoneNumber));
        Assert.AreEqual("1234#5678", converterService.CleanAndFixDialString("1234#5678", PhoneNumberSource.SipUri));
        Assert.AreEqual("1234#5678", converterService.CleanAndFixDialString("1234#5678", PhoneNumberSource.FeatureKey));
        Assert.AreEqual("123#4*56,78", converterService.CleanAndFixDialString("123#4*56,78", PhoneNumberSource.PhoneNumber));
        Assert.AreEqual("123#4*56,78", converterService.CleanAndFixDialString("123#4*56,78", PhoneNumberSource.SipUriOrPhoneNumber));
        Assert.AreEqual("123#4*56,78", converterService.CleanAndFixDialString("123#4*56,78", PhoneNumberSource.SipUri));
        Assert.AreEqual("123#4*56,78", converterService.CleanAndFixDialString("123#4*56,78", PhoneNumberSource.FeatureKey));
    }

    /// <summary>
    /// Caller IDs, passed as IsUciCallerId, yield three forms per number, here with access prefix
    /// 0, area code 241 and country code 49.
    /// </summary>
    [Test]
    public void TestMethodCallerIdWithPublicAccessPrefix()
    {
        var converterService = new PhoneNumberConverterService("0", "241", "49");
        // 123 lies in this range, and the first assertions below expect it returned unchanged in
        // all three forms.
        converterService.AddInternalNumberRange("", "100", "999");

        // The out var declarations here create the three result variables. Later calls overwrite
        // them, so each assertion block checks only the call just before it.
        converterService.ConvertPhoneNumber("123", PhoneNumberSource.Invalid, out var shortNumber, out var nationalNumber, out var numberInE164);
        Assert.AreEqual("123", shortNumber);
        Assert.AreEqual("123", nationalNumber);
        Assert.AreEqual("123", numberInE164);
        
        // Worked case: 0123456 loses the access prefix 0, leaving short 123456. Treated as a local
        // number, it gives national 0 + 241 + 123456 = 0241123456 and E.164 +49 241 123456.
        converterService.ConvertPhoneNumber("0123456", PhoneNumberSource.Invalid, out shortNumber, out nationalNumber, out numberInE164);
        Assert.AreEqual("123456", shortNumber);
        Assert.AreEqual("0241123456", nationalNumber);
        Assert.AreEqual("+49241123456", numberInE164);
        
        // 00721123456 loses the access prefix and leaves 0721123456, already national. So short
        // and national agree, and E.164 replaces the leading 0 with +49.
        converterService.ConvertPhoneNumber("00721123456", PhoneNumberSource.Invalid, out shortNumber, out nationalNumber, out numberInE164);
        Assert.AreEqual("0721123456", shortNumber);
        Assert.AreEqual("0721123456", nationalNumber);
        Assert.AreEqual("+49721123456", numberInE164);
        
        // A different area code, 231, is kept and not replaced by the configured 241.
        converterService.ConvertPhoneNumber("00231123456", PhoneNumberSource.Invalid, out shortNumber, out nationalNumber, out numberInE164);
        Assert.AreEqual("0231123456", shortNumber);
        Assert.AreEqual("0231123456", nationalNumber);
        Assert.AreEqual("+49231123456", numberInE164);
        
        // After the access prefix, 0049241123456 is in international form. Its country code 49 is
        // the configured one, so national drops 0049 and restores the leading 0, giving
        // 0241123456. Short keeps the international form.
        converterService.ConvertPhoneNumber("00049241123456", PhoneNumberSource.Invalid, out shortNumber, out nationalNumber, out numberInE164);
        Assert.AreEqual("0049241123456", shortNumber);
        Assert.AreEqual("0241123456", nationalNumber);
        Assert.AreEqual("+49241123456", numberInE164);
        
        converterService.ConvertPhoneNumber("00049231123456", PhoneNumberSource.Invalid, out shortNumber, out nationalNumber, out numberInE164);
        Assert.AreEqual("0049231123456", shortNumber);
        Assert.AreEqual("0231123456", nationalNumber);
        Assert.AreEqual("+49231123456", numberInE164);
        
        // Country code 1 differs from the configured 49, so national keeps the international form
        // 001555123456 and only E.164 uses +1555123456.
        converterService.ConvertPhoneNumber("0001555123456", PhoneNumberSource.Invalid, out shortNumber, out nationalNumber, out numberInE164);
        Assert.AreEqual("001555123456", shortNumber);
        Assert.AreEqual("001555123456", nationalNumber);
        Assert.AreEqual("+1555123456", numberInE164);
    }

    
    /// <summary>
    /// The same numbers without the leading access 0, and with an empty prefix argument, give
    /// exactly the same outputs. The Extension name used here sends the same IsUciCallerId value as
    /// Invalid.
    /// </summary>
    [Test]
    public void TestMethodCallerIdWithoutPublicAccessPrefix()
    {
        var converterService = new PhoneNumberConverterService("", "241", "49");
        converterService.AddInternalNumberRange("", "100", "999");

        converterService.ConvertPhoneNumber("123", PhoneNumberSource.Extension, out var shortNumber, out var nationalNumber, out var numberInE164);
        Assert.AreEqual("123", shortNumber);
        Assert.AreEqual("123", nationalNumber);
        Assert.AreEqual("123", numberInE164);

        // With nothing to strip, 123456 is itself the short form and is still expanded with area
        // 241 and country 49.
        converterService.ConvertPhoneNumber("123456", PhoneNumberSource.Extension, out shortNumber, out nationalNumber, out numberInE164);
        Assert.AreEqual("123456", shortNumber);
        Assert.AreEqual("0241123456", nationalNumber);
        Assert.AreEqual("+49241123456", numberInE164);

        converterService.ConvertPhoneNumber("0721123456", PhoneNumberSource.Extension, out shortNumber, out nationalNumber, out numberInE164);
        Assert.AreEqual("0721123456", shortNumber);
        Assert.AreEqual("0721123456", nationalNumber);
        Assert.AreEqual("+49721123456", numberInE164);

        converterService.ConvertPhoneNumber("0231123456", PhoneNumberSource.Extension, out shortNumber, out nationalNumber, out numberInE164);
        Assert.AreEqual("0231123456", shortNumber);
        Assert.AreEqual("0231123456", nationalNumber);
        Assert.AreEqual("+49231123456", numberInE164);

        converterService.ConvertPhoneNumber("0049241123456", PhoneNumberSource.Extension, out shortNumber, out nationalNumber, out numberInE164);
        Assert.AreEqual("0049241123456", shortNumber);
        Assert.AreEqual("0241123456", nationalNumber);
        Assert.AreEqual("+49241123456", numberInE164);

        converterService.ConvertPhoneNumber("0049231123456", PhoneNumberSource.Extension, out shortNumber, out nationalNumber, out numberInE164);
        Assert.AreEqual("0049231123456", shortNumber);
        Assert.AreEqual("0231123456", nationalNumber);
        Assert.AreEqual("+49231123456", numberInE164);

        converterService.ConvertPhoneNumber("001555123456", PhoneNumberSource.Extension, out shortNumber, out nationalNumber, out numberInE164);
        Assert.AreEqual("001555123456", shortNumber);
        Assert.AreEqual("001555123456", nationalNumber);
        Assert.AreEqual("+1555123456", numberInE164);
    }

    /// <summary>
    /// With country code 999 the leading national 0 is kept, unlike with 49, so 0721123456 becomes
    /// +999 followed by 0721123456.
    /// </summary>
    [Test]
    public void TestMethodDialWithUnknownCountryCode()
    {
        var converterService = new PhoneNumberConverterService("", "721", "999");
        // Called without a source argument, unlike every other dial-string call in this class.
        Assert.AreEqual("+9990721123456", converterService.CleanAndFixDialString("0721123456"));

        // With access prefix 0, only the first 0 of 00721123456 is removed, and the remaining
        // 0721123456 gets the same +999 treatment as above.
        converterService = new PhoneNumberConverterService("0", "721", "999");
        Assert.AreEqual("+9990721123456", converterService.CleanAndFixDialString("00721123456"));
    }
}
