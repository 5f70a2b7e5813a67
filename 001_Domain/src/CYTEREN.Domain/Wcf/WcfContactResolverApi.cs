/*
 * Resolves phone numbers to display names and searches contacts by name by running the registered
 * resolver callbacks through the inherited InvokeCallbacks. Successful number lookups are cached
 * both as a display name and as the full contact. Later lookups of the same trimmed number are
 * answered from the cache without calling back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Wcf;
using CYTEREN.Domain.WCF.Wcf.Interfaces;

namespace CYTEREN.Domain.Wcf
{
	public class WcfContactResolverApi : ContactResolverApi
	{
		// number -> names
		private readonly ConcurrentDictionary<string, string> _resolvedNumbersCache;
		// number -> contacts
		private readonly ConcurrentDictionary<string, UccResolvedContact> _resolvedContactsCache;
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		internal WcfContactResolverApi()
		{
			_resolvedNumbersCache = new ConcurrentDictionary<string, string>();
			_resolvedContactsCache = new ConcurrentDictionary<string, UccResolvedContact>();
		}
		
		internal bool TryResolveNumberToName(string number, out string displayName)
		{
			displayName = null;

			if (string.IsNullOrEmpty(number))
				return false;

			// Trimming lets " 123 " and "123" share a cache entry, and whitespace-only input
			// returns false.
			number = number.Trim();

			if (string.IsNullOrEmpty(number))
				return false;

			// Only hits are cached, so an unresolved number reaches the callbacks again on every
			// call.
			if (_resolvedNumbersCache.TryGetValue(number, out displayName))
				return true;

			bool foundName = false;
			string resolvedName = string.Empty;
			InvokeCallbacks(callback =>
			{
				UccResolvedContact resolvedContact = callback.ResolveNumberToName(number);
				if (resolvedContact == null)
				{
					return;
				}

				foundName = true;
				resolvedName = CYTEREN.Utils.CommonUtils.MakeDisplayName(resolvedContact.FirstName, resolvedContact.LastName, resolvedContact.Name, resolvedContact.Company);
				_logger.Trace($"Resolved number {number} to {resolvedName}");
				// If several callbacks resolve the number, resolvedName ends with the last one's
				// name, while TryAdd keeps the first in each cache.
				_resolvedNumbersCache.TryAdd(number, resolvedName);
				_resolvedContactsCache.TryAdd(number, resolvedContact);
			}, true);

			if (foundName == false)
				return false;

			displayName = resolvedName;
			return foundName;
		}
		
		internal bool TryFindContactsByName(string searchString, out List<UccResolvedContact> resolvedContacts)
		{
			bool foundAnyContacts = false;
			resolvedContacts = new List<UccResolvedContact>();
			List<UccResolvedContact> contacts = null;
			
			InvokeCallbacks(callback =>
			{
				// Each callback overwrites contacts, so resolvedContacts is the list from the last
				// callback run, or null if none ran.
				contacts = callback.FindContactsByName(searchString);
				if (contacts == null || contacts.Any() == false) return;

				foundAnyContacts = true;
			}, true);

			resolvedContacts = contacts;
			return foundAnyContacts;
		}
	}
}
