using NUnit.Framework;
using CYTEREN.Utils.CommandLine;

namespace CYTEREN.Utils.UnitTests
{
    [TestFixture]
    public class CommandLineArgsTests
    {
        [Test]
        public void ParseCommandLineArgsTellsTheFaxStartsFromOthers()
        {
            // Both switch prefixes and mixed case are accepted, and PDF paths before and after
            // -number all land in PdfFiles in the order given.
            var fax = (FaxCommandLineArgs)CommandLineArgsUtils.ParseCommandLineArgs(
                new[] { "-FAX", @"C:\a.pdf", "-number", "+49301234", @"C:\b.pdf", "/delete" });
            Assert.AreEqual(new[] { @"C:\a.pdf", @"C:\b.pdf" }, fax.PdfFiles);
            Assert.AreEqual("+49301234", fax.FaxNumber);
            Assert.IsTrue(fax.DeletePdfAfterSent);

            var faxPrinter = (FaxPrinterCommandLineArgs)CommandLineArgsUtils.ParseCommandLineArgs(new[] { "/faxprinter", @"C:\p.pdf", @"C:\p.txt" });
            Assert.AreEqual(@"C:\p.pdf", faxPrinter.PdfFile);
            Assert.AreEqual(@"C:\p.txt", faxPrinter.TextFile);

            var serialFax = (SerialFaxCommandLineArgs)CommandLineArgsUtils.ParseCommandLineArgs(new[] { "-serialfax", @"C:\in.csv", @"C:\out.csv" });
            Assert.AreEqual(@"C:\in.csv", serialFax.SerialFaxInputFile);
            Assert.AreEqual(@"C:\out.csv", serialFax.SerialFaxOutputFile);
            // Without a delete switch, DeletePdfFilesAfterSent stays false.
            Assert.IsFalse(serialFax.DeletePdfFilesAfterSent);

            // An argument that starts no known mode, and no argument at all, both give
            // CommonCommandLineArgs with the arguments as given.
            var common = (CommonCommandLineArgs)CommandLineArgsUtils.ParseCommandLineArgs(new[] { "tel:+49301234" });
            Assert.AreEqual(new[] { "tel:+49301234" }, common.Arguments);
            Assert.IsInstanceOf<CommonCommandLineArgs>(CommandLineArgsUtils.ParseCommandLineArgs(new string[0]));
        }
    }
}
