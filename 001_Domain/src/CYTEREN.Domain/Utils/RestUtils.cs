/*
 * Helpers for the generated Swagger client: filling address book attributes from a block and
 * reading an API error message.
 */
using System;
using System.Collections.ObjectModel;
using IO.Swagger.Client;
using IO.Swagger.Model;
using Newtonsoft.Json.Linq;
using NLog;
using CYTEREN.Domain.Models.Uci.AddressBook;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.Utils;

public static class RestUtils
{
	private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

	/// <summary>
	/// The collection is created when null and cleared otherwise, so it ends with only this block's
	/// attributes; exceptions are logged, not thrown.
	/// </summary>
	internal static void GetBlockAttributes(Block block, ref ObservableCollection<AddressBookAttribute> blockAttributes)
	{
		try
		{
			if (blockAttributes == null)
			{
				blockAttributes = new ObservableCollection<AddressBookAttribute>();
			}
			else
			{
				blockAttributes.Clear();
			}
			if (block?.Attributes == null)
			{
				return;
			}
			foreach (IO.Swagger.Model.Attribute attribute in block.Attributes)
			{
				Logger.Trace($"Attribute name: {attribute.Name}, display key: {attribute.DisplayKey}, localization: {attribute.I18nDisplayName}");
				blockAttributes.Add(new AddressBookAttribute(attribute));
			}
		}
		catch (Exception ex)
		{
			Logger.Error(ex);
		}
	}

	public static string GetErrorMessageFromApiException(ApiException apiException)
	{
		try
		{
			// With error content {"message":"Not found"} this returns "Not found"; unparsable
			// content or a missing message key falls back to the exception's own Message.
			JObject obj = JObject.Parse(apiException.ErrorContent.ToString());
			return obj["message"].ToString();
		}
		catch (Exception)
		{
			return apiException.Message;
		}
	}
}
