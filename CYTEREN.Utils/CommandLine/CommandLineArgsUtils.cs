// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace CYTEREN.Utils.CommandLine;

/// <summary>
/// Reads the command line. A second start of the program hands its arguments to the running one in a WM_COPYDATA
/// message whose data is the arguments as UTF-16 text, one per line.
/// Options start with "-" or "/" and are not case sensitive.
/// </summary>
public static class CommandLineArgsUtils
{
    private const int WmCopyData = 0x004A;
    private const char ArgumentSeparator = '\n';

    /// <summary>The arguments of a WM_COPYDATA message; null for any other message.</summary>
    public static CommandLineArgs CreateCommandLineArgs(int message, IntPtr lParam)
    {
        if (message != WmCopyData || lParam == IntPtr.Zero)
        {
            return null;
        }

        var copyData = Marshal.PtrToStructure<CopyData>(lParam);
        var text = copyData.Data == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(copyData.Data, copyData.DataSize / sizeof(char));
        return ParseCommandLineArgs(text.TrimEnd('\0').Split(ArgumentSeparator, StringSplitOptions.RemoveEmptyEntries));
    }

    public static CommandLineArgs ParseCommandLineArgs(IReadOnlyList<string> arguments)
    {
        var values = arguments.Skip(1).Where(argument => !IsOption(argument)).ToList();
        var deleteAfterSent = arguments.Any(argument => IsOption(argument, "delete"));

        if (arguments.Count > 0 && IsOption(arguments[0], "fax"))
        {
            var faxArgs = new FaxCommandLineArgs { DeletePdfAfterSent = deleteAfterSent };
            for (var i = 1; i < arguments.Count; i++)
            {
                if (IsOption(arguments[i], "number"))
                {
                    faxArgs.FaxNumber = i + 1 < arguments.Count ? arguments[++i] : null;
                }
                else if (!IsOption(arguments[i]))
                {
                    faxArgs.PdfFiles.Add(arguments[i]);
                }
            }

            return faxArgs;
        }

        if (arguments.Count > 0 && IsOption(arguments[0], "faxprinter"))
        {
            return new FaxPrinterCommandLineArgs { PdfFile = values.ElementAtOrDefault(0), TextFile = values.ElementAtOrDefault(1) };
        }

        if (arguments.Count > 0 && IsOption(arguments[0], "serialfax"))
        {
            return new SerialFaxCommandLineArgs
            {
                SerialFaxInputFile = values.ElementAtOrDefault(0),
                SerialFaxOutputFile = values.ElementAtOrDefault(1),
                DeletePdfFilesAfterSent = deleteAfterSent
            };
        }

        var commonArgs = new CommonCommandLineArgs();
        commonArgs.Arguments.AddRange(arguments);
        return commonArgs;
    }

    private static bool IsOption(string argument)
    {
        return argument.Length > 1 && argument[0] is '-' or '/' && char.IsLetter(argument[1]);
    }

    private static bool IsOption(string argument, string name)
    {
        return IsOption(argument) && argument.Substring(1).Equals(name, StringComparison.OrdinalIgnoreCase);
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct CopyData
    {
        public IntPtr Type;
        public int DataSize;
        public IntPtr Data;
    }
}
