/*
 * Runs function-key searches against the search service and returns the matches as UccFunctionKey
 * objects. The constructor builds a DynamicData pipeline that merges address-book and user
 * results, maps both to function keys and binds them into a read-only collection.
 * SearchFunctionKeys cancels any pending search, runs one search at a time behind a semaphore, and
 * starts a search under a fresh id. It then waits for the matching finish notification and
 * snapshots the bound collection. A cancelled wait yields null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using NLog;
using Splat;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Models.Uci;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Services.Various.Interfaces;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Wcf;

namespace CYTEREN.Domain.Wcf
{
	public sealed class WcfSearchApi : SearchApi, IDisposable
	{
		private readonly ISearchService _searchService;
		/// <summary>
		/// Allows one search at a time.
		/// </summary>
		private readonly SemaphoreSlim _asyncLock;
		/// <summary>
		/// Guards the cancellation source, which both a running search and a new caller's
		/// TerminateSearchRequest touch.
		/// </summary>
		private readonly object _terminateLock;
		private readonly ReadOnlyObservableCollection<UccFunctionKey> _searchResults;
		private readonly IDisposable _searchResultsSubscribe;
		private CancellationTokenSource _searchRequestCancellation;

		internal WcfSearchApi(ISearchService searchService = null)
		{
			_searchService = searchService ?? Splat.Locator.Current.GetService<ISearchService>();
			_asyncLock = new SemaphoreSlim(1);
			_terminateLock = new object();

			// Passed as Bind's second argument, which DynamicData uses as the reset threshold.
			// Change sets larger than this reset the collection instead of being applied item by
			// item; it doesn't cap the count.
			const int limit = 25;
			// Without a search service no pipeline exists and _searchResults stays null.
			_searchResultsSubscribe = _searchService?.ConnectAddressBookResults()
			                                       .Transform(resolvedContact =>
			                                       {
				                                       List<UciPhoneNumber> phoneNumbers = resolvedContact.PhoneNumbers;
				                                       return new UccFunctionKey
				                                       {
					                                       Name = resolvedContact.Name,
					                                       HomePhone = GetPhoneNumber(phoneNumbers, UciPhoneNumberType.PhoneNumberHome),
					                                       InternalPhone = GetPhoneNumber(phoneNumbers, UciPhoneNumberType.PhoneNumberInternal),
					                                       MobilePhone = GetPhoneNumber(phoneNumbers, UciPhoneNumberType.PhoneNumberMobile),
					                                       Phone = GetPhoneNumber(phoneNumbers, UciPhoneNumberType.PhoneNumberCompany),
					                                       Phone2 = GetPhoneNumber(phoneNumbers, UciPhoneNumberType.PhoneNumberOffice)
				                                       };
			                                       }, false)
			                                       .Merge(_searchService.ConnectUserResults().Transform(uciUser =>
			                                       {
				                                       List<UciPhoneNumber> phoneNumbers = uciUser.PhoneNumbers;
				                                       return new UccFunctionKey
				                                       {
					                                       Name = uciUser.Name,
					                                       HomePhone = GetPhoneNumber(phoneNumbers, UciPhoneNumberType.PhoneNumberHome),
					                                       InternalPhone = uciUser.InternalPhoneNumber,
					                                       MobilePhone = GetPhoneNumber(phoneNumbers, UciPhoneNumberType.PhoneNumberMobile),
					                                       Phone = GetPhoneNumber(phoneNumbers, UciPhoneNumberType.PhoneNumberCompany),
					                                       Phone2 = GetPhoneNumber(phoneNumbers, UciPhoneNumberType.PhoneNumberOffice)
				                                       };
			                                       }, false))
			                                       .Bind(out _searchResults, limit)
			                                       .Subscribe();
		}

		public override async Task<UccFunctionKeySearchResult> SearchFunctionKeys(string searchTerm, bool includeAvatar)
		{
			// Cancelling before waiting on the lock releases a search still waiting for its finish
			// notification. That search returns null and frees the semaphore for this call.
			TerminateSearchRequest();

			await _asyncLock.WaitAsync();

			try
			{
				CancellationToken token;
				lock (_terminateLock)
				{
					_searchRequestCancellation = new CancellationTokenSource();
					token = _searchRequestCancellation.Token;
				}

				string searchId = Guid.NewGuid().ToString();
				// The listener is set up before Search is called so an early finish isn't missed,
				// and the id filter ignores other searches' completions.
				Task<string> cb = _searchService.SearchFinished.Where(x => x.Equals(searchId)).FirstAsync().ToTask(token);
				_searchService.Search(searchTerm, searchId, false);

				try
				{
					await cb;
					// ToList takes a snapshot, so later changes to the bound collection don't
					// alter the returned result.
					return new UccFunctionKeySearchResult(searchTerm, _searchResults.ToList());
				}
				catch (TaskCanceledException)
				{
					return null;
				}
			}
			finally
			{
				_asyncLock.Release();
			}
		}

		private void TerminateSearchRequest()
		{
			lock (_terminateLock)
			{
				try
				{
					_searchRequestCancellation?.Cancel();
					_searchRequestCancellation?.Dispose();
				}
				finally
				{
					// Nulled in finally so the field is cleared even if Cancel throws from a
					// registered callback.
					_searchRequestCancellation = null;
				}
			}
		}
		
		private string GetPhoneNumber(List<UciPhoneNumber> phoneNumbers, UciPhoneNumberType phoneNumberType)
		{
			// The first number of the requested type wins, and an empty string stands for none.
			return phoneNumbers.FirstOrDefault(x => x.NumberType == phoneNumberType)?.Number ?? String.Empty;
		}

		public void Dispose()
		{
			TerminateSearchRequest();

			_asyncLock?.Dispose();
			_searchResultsSubscribe?.Dispose();
			// The search service is disposed here even when it was passed in by the caller.
			_searchService?.Dispose();
		}
	}
}
