// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System.Collections.Generic;

namespace CYTEREN.Utils.CommandLine;

/// <summary>What the program was started with (or what a second start of it handed over to the running one).</summary>
public abstract class CommandLineArgs
{
}

/// <summary>"-fax file.pdf [file2.pdf ...] [-number faxNumber] [-delete]": send the PDF files as faxes (to the number, or ask for it).</summary>
public class FaxCommandLineArgs : CommandLineArgs
{
    public List<string> PdfFiles { get; } = new();

    public string FaxNumber { get; set; }

    public bool DeletePdfAfterSent { get; set; }
}

/// <summary>"-faxprinter file.pdf file.txt": a document printed on the fax printer; the text file holds the fax number.</summary>
public class FaxPrinterCommandLineArgs : CommandLineArgs
{
    public string PdfFile { get; set; }

    public string TextFile { get; set; }
}

/// <summary>"-serialfax input.csv output.csv [-delete]": a serial fax; the input lists the faxes, the output gets their results.</summary>
public class SerialFaxCommandLineArgs : CommandLineArgs
{
    public string SerialFaxInputFile { get; set; }

    public string SerialFaxOutputFile { get; set; }

    public bool DeletePdfFilesAfterSent { get; set; }
}

/// <summary>Any other start, e.g. a plain second start or a "tel:" link: the arguments as given.</summary>
public class CommonCommandLineArgs : CommandLineArgs
{
    public List<string> Arguments { get; } = new();
}
