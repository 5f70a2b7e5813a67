using System.ComponentModel;
using NUnit.Framework;
using CYTEREN.Localization;
using IO.Swagger.Model;

namespace CYTEREN.Domain.UnitTests
{
    [TestFixture]
    public class LocalizationTests
    {
        [Test]
        public void TestLocalizationResourceReadsNeutralResources()
        {
            // Expects the neutral-resource text with the version filled into its single
            // placeholder.
            Assert.AreEqual("Update date: 1.2.3", string.Format(LocalizationResource.AboutUpdateDate, "1.2.3"));
        }

        [Test]
        public void TestEnumLocalizationConverterReturnsLocalizedText()
        {
            // The type converter found for the enum yields localized text, "When busy", not the
            // member name BUSY.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(FunctionKey.ForwardTypeEnum));

            Assert.AreEqual("When busy", converter.ConvertToString(FunctionKey.ForwardTypeEnum.BUSY));
        }
    }
}
