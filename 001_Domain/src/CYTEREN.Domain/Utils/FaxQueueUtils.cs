/*
 * Builds fax send jobs and the status text shown for them. ReadInputFile turns a delimited list of
 * number and PDF path pairs into QueuedFax entries, cleaning each number through the phone number
 * converter and dropping rows that cannot be sent. ExtractFaxNumber pulls a marked number out of a
 * text file and cleans it the same way. The two GetQueuedFaxStateInfo overloads turn a fax state
 * into localized text, the OneHub overload first folding its states into UciFaxState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic.FileIO;
using NLog;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Localization;

namespace CYTEREN.Domain.Utils;

public static class FaxQueueUtils
{
	private const string NumberPattern = "\\@\\@(\\+?[\\d\\(\\) -\\./]+)\\@\\@";

	private static readonly Logger Logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

	/// <summary>
	/// Captures in group 1 the text between two @@ markers, an optional plus followed by digits and
	/// punctuation; for "@@+49 (30) 1234-5@@" it yields "+49 (30) 1234-5".
	/// </summary>
	private static readonly Regex NumberRegex = new Regex("\\@\\@(\\+?[\\d\\(\\) -\\./]+)\\@\\@", RegexOptions.Compiled | RegexOptions.IgnoreCase);

	/// <summary>
	/// Each row needs the fax number in its first field and the PDF path in its second; further
	/// fields are ignored. Every resulting entry shares the same output path and delete flag.
	/// </summary>
	public static List<QueuedFax> ReadInputFile(string serialFaxInputFile, string serialFaxOutputFile, bool deletePdfAfterSent, IPhoneNumberConverterService phoneNumberConverterService)
	{
		List<QueuedFax> list = new List<QueuedFax>();
		using (TextFieldParser textFieldParser = new TextFieldParser(serialFaxInputFile))
		{
			textFieldParser.TextFieldType = FieldType.Delimited;
			// Both comma and semicolon separate fields, so "0301234;C:\fax\a.pdf" and
			// "0301234,C:\fax\a.pdf" read the same; quoted fields may contain either character.
			textFieldParser.Delimiters = new string[2] { ",", ";" };
			textFieldParser.HasFieldsEnclosedInQuotes = true;
			while (!textFieldParser.EndOfData)
			{
				string[] array = textFieldParser.ReadFields();
				if (array == null || array.Length < 2)
				{
					continue;
				}
				string text = array[0];
				string text2 = phoneNumberConverterService.CleanAndFixDialString(text, PhoneNumberSource.IsFromUnknownSource);
				if (string.IsNullOrEmpty(text2))
				{
					Logger.Warn("Cleaned fax number is empty. Orignal number: " + text);
					continue;
				}
				string text3 = array[1];
				if (string.IsNullOrEmpty(text3))
				{
					Logger.Warn("No fax file name. Fax number: " + text);
					continue;
				}
				// The extension check ignores case, so "a.PDF" passes while "a.tif" is skipped.
				if (Path.GetExtension(text3).ToLower() != ".pdf")
				{
					Logger.Warn("No pdf file name: " + text3);
					continue;
				}
				try
				{
					// A row whose file does not exist, or whose existence check throws, is skipped
					// with a log entry rather than ending the read.
					if (!File.Exists(text3))
					{
						Logger.Warn("Pdf file not found: " + text3);
						continue;
					}
				}
				catch (Exception exception)
				{
					Logger.Error(exception, "Pdf file not found: {faxPdfFile}");
					continue;
				}
				Logger.Trace($"Send fax to number: {text2}, original number: {text}, file: {text3}");
				list.Add(new QueuedFax
				{
					FaxNumber = text2,
					FilePath = text3,
					DeleteTemporaryFile = deletePdfAfterSent,
					OriginalFaxNumber = text,
					ResultOutputPath = serialFaxOutputFile
				});
			}
			return list;
		}
	}

	public static string ExtractFaxNumber(string textFile, IPhoneNumberConverterService phoneNumberConverterService)
	{
		if (string.IsNullOrEmpty(textFile))
		{
			return string.Empty;
		}
		if (!File.Exists(textFile))
		{
			return string.Empty;
		}
		Logger.Trace("DetermineFaxNumberFromFile: Trying to determine number from fax text file.");
		string text = string.Empty;
		try
		{
			using (StreamReader streamReader = new StreamReader(textFile))
			{
				// Only the first marked number in the file is used; with no match the empty string
				// goes to the converter.
				Match match = NumberRegex.Match(streamReader.ReadToEnd());
				if (match.Success)
				{
					text = match.Groups[1].Value;
				}
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex);
			throw;
		}
		Logger.Trace("DetermineFaxNumberFromFile: Number retrieved from file: " + text);
		return phoneNumberConverterService.CleanAndFixDialString(text, PhoneNumberSource.IsFromUnknownSource);
	}

	public static string GetQueuedFaxStateInfo(this OneHubOutgoingFaxState outgoingFaxState, int retryCount)
	{
		// Any OneHub state other than sending, sent or file not found is reported as failed.
		var faxState = outgoingFaxState switch
		{
			OneHubOutgoingFaxState.Sending => UciFaxState.FaxSending,
			OneHubOutgoingFaxState.SentSuccessful => UciFaxState.FaxSent,
			OneHubOutgoingFaxState.FileNotFound => UciFaxState.FaxNoFile,
			_ => UciFaxState.FaxFailed
		};
		return GetQueuedFaxStateInfo(faxState, retryCount);
	}

	public static string GetQueuedFaxStateInfo(UciFaxState faxState, int retryCount)
	{
		string text = string.Empty;
		switch (faxState)
		{
		case UciFaxState.FaxSent:
			text = LocalizationResource.FaxQueueSent;
			break;
		case UciFaxState.FaxNoFile:
			text = LocalizationResource.FaxQueueNoFile;
			break;
		case UciFaxState.FaxBusy:
			text = LocalizationResource.FaxQueueBusy;
			break;
		case UciFaxState.FaxNoAnswer:
			text = LocalizationResource.FaxQueueNoAnswer;
			break;
		case UciFaxState.FaxNoFaxDevice:
			text = LocalizationResource.FaxQueueNoFaxDevice;
			break;
		case UciFaxState.FaxFailed:
			text = LocalizationResource.FaxQueueFailed;
			break;
		case UciFaxState.FaxWaiting:
			text = LocalizationResource.FaxQueueWaiting;
			break;
		case UciFaxState.FaxProceeding:
			text = LocalizationResource.FaxQueueProceeding;
			break;
		case UciFaxState.FaxSending:
			text = LocalizationResource.FaxQueueSending;
			break;
		case UciFaxState.FaxQueued:
			text = LocalizationResource.FaxQueueQueued;
			break;
		}
		// A nonzero retry count wraps the state text in the count format, so busy with retryCount
		// 2 gives the busy text combined with 2; a state with no case above leaves the text empty.
		if (retryCount != 0)
		{
			return string.Format(LocalizationResource.FaxQueueResultWithCount, text, retryCount);
		}
		return text;
	}
}
