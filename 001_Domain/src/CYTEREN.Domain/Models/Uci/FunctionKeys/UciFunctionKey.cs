using de.cyteren.integration.uci.java.v30.types;
using IO.Swagger.Api;
using IO.Swagger.Model;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Models.Uci.UserState;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Media;

namespace CYTEREN.Domain.Models.Uci.FunctionKeys
{
	using FunctionKey = de.cyteren.integration.uci.java.v30.types.FunctionKey;
	using UserState = CYTEREN.Domain.Models.Uci.UserState.UciUserState;
	/// <summary>
	/// Class represent a Cyteren function key bundle all funktion key data.
	/// </summary>
	public class UciFunctionKey : IDisposable
	{

		/// <summary>
		/// Each subject is a ReplaySubject(1), so a late subscriber gets the last value. The
		/// constructor publishes nothing, so until the first UpdateFunctionKey a subscriber sees no
		/// initial state, hash or user state.
		/// </summary>
		private readonly ISubject<UciFunctionKeyState> _keyStateChanged = new ReplaySubject<UciFunctionKeyState>(1);
		private readonly ISubject<UserState> _userStateChanged = new ReplaySubject<UserState>(1);
		private readonly ISubject<string> _imageHashChanged = new ReplaySubject<string>(1);

		private List<string> _eMailAddresses;
		private List<UciPhoneNumber> _phoneNumbers;
		private List<UciPhoneNumber> _faxNumbers;

		private string _homePhone;
		private string _internalPhone;
		private string _mobilePhone;
		private string _phone;
		private string _phone2;
		private string _fax;
		private string _email;

		private string _searchId;
		private IUciFunctionKeyService _uciFunctionKeyService;


		private bool _isDisposed;

		/// <summary>
		/// Observable that returns changes to the <see cref="UciFunctionKeyState"/>
		/// </summary>
		public IObservable<UciFunctionKeyState> KeyStateChanged => _keyStateChanged.AsObservable();

		/// <summary>
		/// Observable that returns changes to the <see cref="UserState"/>
		/// </summary>
		public IObservable<UserState> UserStateChanged => _userStateChanged.AsObservable();

		/// <summary>
		/// Observable that returns changes to the image hash
		/// </summary>
		public IObservable<string> ImageHashChanged => _imageHashChanged.AsObservable();

		/// <summary>
		///     Internal IOS key id (Contact)
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		///     Image hash used for avatar catching
		/// </summary>
		public string ImageHash { get; set; }

		public ImageSource Avatar { get; set; }

		/// <summary>
		///     Name/description of this functional key.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		///     Position of the key in the key shelf (R7)
		/// </summary>
		public int Position { get; set; }

		public UciFunctionKeyState State { get; set; }

		/// <summary>
		///     Type of the key (1 == BLF others are not known yet)
		/// </summary>
		public UciFunctionKeyType KeyType { get; set; }

		/// <summary>
		///     User state object use to get the state of a user on a DLG
		/// </summary>
		public UserState UciUserState { get; set; }

		/// <summary>
		///     EMail address of the users
		/// </summary>
		public string Email => _email;

		/// <summary>
		///     Jabber id of the users used in the cloud
		/// </summary>
		public string JabberId { get; set; }

		/// <summary>
		/// Fax number of the users home location
		/// </summary>
		public string HomeFax { get; set; }

		/// <summary>
		/// Fax number
		/// </summary>
		public string OtherFax { get; set; }

		/// <summary>
		///     Phone number of the users used by house
		/// </summary>
		public string HomePhone
		{
			get => _homePhone;
			set => _homePhone = value;
		}

		/// <summary>
		///     Internal phone number of the users in the local Cyteren
		/// </summary>
		public string InternalPhone
		{
			get => _internalPhone;
			set => _internalPhone = value;
		}

		/// <summary>
		///     Mobile phone number
		/// </summary>
		public string MobilePhone
		{
			get => _mobilePhone;
			set => _mobilePhone = value;
		}

		/// <summary>
		///     Internal/external phone number (SIP URI )
		/// </summary>
		public string Phone
		{
			get => _phone;
			set => _phone = value;
		}

		/// <summary>
		///     External phone number (SIP URI )
		/// </summary>
		public string Phone2
		{
			get => _phone2;
			set => _phone2 = value;
		}

		/// <summary>
		///     Fax number
		/// </summary>
		public string Fax
		{
			get => _fax;
			set => _fax = value;
		}

		/// <summary>
		///     List of all phone numbers
		/// </summary>
		public List<UciPhoneNumber> PhoneNumbers
		{
			get => _phoneNumbers;
			set => _phoneNumbers = value;
		}

		/// <summary>
		///     List of all fax numbers
		/// </summary>
		public List<UciPhoneNumber> FaxNumbers
		{
			get => _faxNumbers;
			set => _faxNumbers = value;
		}

		/// <summary>
		///     List of all email addresses
		/// </summary>
		public List<string> EMailAddresses
		{
			get => _eMailAddresses;
			set => _eMailAddresses = value;
		}

		/// <summary>
		///     Internal constructor only invoked by the UCI service
		/// </summary>
		/// <param name="funcKey"></param>
		/// <param name="searchId"></param>
		/// <param name="uciFunctionKeyService"></param>
		internal UciFunctionKey(FunctionKey funcKey, string searchId, IUciFunctionKeyService uciFunctionKeyService)
		{
			// The constructor sets State and ImageHash directly, without the subjects. Id,
			// Position and KeyType are set only here; UpdateFunctionKey never changes them.
			Id = funcKey.getId();
			TimeStamp = DateTime.Now;
			ImageHash = funcKey.getImageHash();
			Name = funcKey.getName();
			Position = funcKey.getPosition();
			State = UciUtils.ConvertFunctionKeyState(funcKey.getState());
			KeyType = UciUtils.ConvertFunctionKeyType(funcKey.getType());
			_searchId = searchId;
			_uciFunctionKeyService = uciFunctionKeyService;
			// The three list updates must run before the Phone/InternalPhone check, because that
			// check reads the backing fields these calls set.
			UpdateEMailAddresses(funcKey);
			UpdatePhoneNumbers(funcKey);
			UpdateFaxNumbers(funcKey);
			JabberId = funcKey.getChatId();
			// A Phone equal to InternalPhone is cleared so the number is not offered twice. Only
			// the field is cleared; the list entry stays. Since _phone is processed after
			// _internalPhone, that entry's type is PhoneNumberOther.
			if (Phone == InternalPhone)
			{
				Phone = string.Empty;
			}

			// Only LDG keys take the server's user state here; other types start with an empty
			// UserState. Later updates apply any non-null user state whatever the type.
			UciUserState = KeyType == UciFunctionKeyType.LDG ? new UserState(funcKey.getUserState()) : new UserState();

		}

		/// <summary>
		/// Runs at most once. A key created without a search id has no search request to end, and
		/// it keeps its service reference.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			_isDisposed = true;

			if (string.IsNullOrEmpty(_searchId))
			{
				return;
			}
			_uciFunctionKeyService?.TerminateSearchRequestAsync(_searchId, this);
			_searchId = string.Empty;
			_uciFunctionKeyService = null;
		}

		/// <summary>
		///     Update an existing function key wth new values
		/// </summary>
		/// <param name="funcKey"></param>
		public void UpdateFunctionKey(FunctionKey funcKey)
		{
			// Unlike the Set helpers elsewhere, image hash and state are published on every
			// update, even when unchanged.
			TimeStamp = DateTime.Now;
			Name = funcKey.getName();
			SetImageHash(funcKey.getImageHash());
			SetKeyState(UciUtils.ConvertFunctionKeyState(funcKey.getState()));
			UpdateEMailAddresses(funcKey);
			UpdatePhoneNumbers(funcKey);
			UpdateFaxNumbers(funcKey);
			JabberId = funcKey.getChatId();
			if (Phone == InternalPhone)
			{
				Phone = string.Empty;
			}

			UpdateUserState(funcKey.getUserState());
		}

		private void SetKeyState(UciFunctionKeyState keyState)
		{
			State = keyState;
			_keyStateChanged.OnNext(keyState);
		}

		private void SetImageHash(string imageHash)
		{
			ImageHash = imageHash;
			_imageHashChanged.OnNext(imageHash);
		}

		/// <summary>
		/// Update all phone numbers of functionkey object from UCI
		/// </summary>
		/// <param name="functionKey"></param>
		private void UpdatePhoneNumbers(FunctionKey functionKey)
		{
			if (PhoneNumbers == null)
			{
				PhoneNumbers = new List<UciPhoneNumber>();
			}

			// Fields that hold the same number share one list entry, and the last field processed
			// sets its type. _phone and _phone2 both map to PhoneNumberOther.
			UpdateField(ref _homePhone, functionKey.getHomePhoneNumber(), ref _phoneNumbers, UciPhoneNumberType.PhoneNumberHome);
			UpdateField(ref _internalPhone, functionKey.getInternalPhoneNumber(), ref _phoneNumbers, UciPhoneNumberType.PhoneNumberInternal);
			UpdateField(ref _mobilePhone, functionKey.getMobilePhoneNumber(), ref _phoneNumbers, UciPhoneNumberType.PhoneNumberMobile);
			UpdateField(ref _phone, functionKey.getPhoneNumber(), ref _phoneNumbers, UciPhoneNumberType.PhoneNumberOther);
			UpdateField(ref _phone2, functionKey.getPhoneNumber2(), ref _phoneNumbers, UciPhoneNumberType.PhoneNumberOther);
		}

		/// <summary>
		/// Update all fax numbers of functionkey object from UCI
		/// </summary>
		/// <param name="functionKey"></param>
		private void UpdateFaxNumbers(FunctionKey functionKey)
		{
			if (FaxNumbers == null)
			{
				FaxNumbers = new List<UciPhoneNumber>();
			}

			UpdateField(ref _fax, functionKey.getFax(), ref _faxNumbers, UciPhoneNumberType.PhoneNumberFax);
		}

		/// <summary>
		/// Update the field of the list
		/// </summary>
		/// <param name="backingMember"></param>
		/// <param name="newValue"></param>
		/// <param name="list"></param>
		/// <param name="uciPhoneNumberType"></param>
		private void UpdateField(ref string backingMember, string newValue, ref List<UciPhoneNumber> list, UciPhoneNumberType uciPhoneNumberType)
		{
			// string.Equals treats two nulls as equal but null and "" as different. Going from
			// null to "" only stores "" and leaves the list unchanged.
			if (string.Equals(backingMember, newValue))
			{
				return;
			}

			var oldValue = backingMember;
			if (!string.IsNullOrEmpty(oldValue))
			{
				// Only the first entry with the old number is removed.
				var ph = list.Find(num => string.Equals(num.Number, oldValue));
				if (ph != null)
				{
					list.Remove(ph);
				}
			}

			backingMember = newValue;

			if (string.IsNullOrEmpty(newValue))
			{
				return;
			}

			// An entry already holding the number is retyped instead of added again, so the list
			// keeps one entry per number.
			var newPhoneNumber = list.Find(num => string.Equals(num.Number, newValue));
			if (newPhoneNumber != null)
			{
				newPhoneNumber.NumberType = uciPhoneNumberType;
			}
			else
			{
				list.Add(
					new UciPhoneNumber
					{
						Number = newValue,
						NumberType = uciPhoneNumberType
					});
			}
		}

		/// <summary>
		/// Update all email addresses of functionkey object from UCI
		/// </summary>
		/// <param name="functionKey"></param>
		private void UpdateEMailAddresses(FunctionKey functionKey)
		{
			if (EMailAddresses == null)
			{
				EMailAddresses = new List<string>();
			}

			UpdateField(ref _email, functionKey.getEmail(), ref _eMailAddresses);
		}

		/// <summary>
		/// Update the field of the list
		/// </summary>
		/// <param name="backingMember"></param>
		/// <param name="newValue"></param>
		/// <param name="list"></param>
		private void UpdateField(ref string backingMember, string newValue, ref List<string> list)
		{
			// Remove drops only the first match, and the Contains check below keeps each address
			// in the list once.
			if (string.Equals(backingMember, newValue))
			{
				return;
			}

			var oldValue = backingMember;
			if (!string.IsNullOrEmpty(oldValue))
			{
				list.Remove(oldValue);
			}

			backingMember = newValue;

			if (string.IsNullOrEmpty(newValue))
			{
				return;
			}

			if (list.Contains(newValue))
			{
				return;
			}
			list.Add(newValue);
		}

		/// <summary>
		/// Update the state of the user
		/// </summary>
		/// <param name="userState"></param>
		private void UpdateUserState(de.cyteren.integration.uci.java.v30.types.UserState userState)
		{
			// A null user state keeps the current one and publishes nothing.
			if (userState == null )
			{
				return;
			}

			// Update changes the existing UserState object, so every notification pushes the same
			// reference.
			UciUserState.Update(userState);

			_userStateChanged.OnNext(UciUserState);
		}

		/// <summary>
		/// Set on construction and on every UpdateFunctionKey.
		/// </summary>
		internal DateTime TimeStamp { get; private set; }

		/// <summary>
		/// Priority is internal, Phone, Phone2, mobile, then home. The result is an empty string,
		/// never null, when all are empty.
		/// </summary>
		public string GetPrimaryPhoneNumber()
		{
			if (!string.IsNullOrEmpty(InternalPhone))
			{
				return InternalPhone;
			}
			if (!string.IsNullOrEmpty(Phone))
			{
				return Phone;
			}
			if (!string.IsNullOrEmpty(Phone2))
			{
				return Phone2;
			}
			if (!string.IsNullOrEmpty(MobilePhone))
			{
				return MobilePhone;
			}
			return !string.IsNullOrEmpty(HomePhone) ? HomePhone : string.Empty;
		}

		/// <summary>
		/// Only Fax is filled from the function key in this class; OtherFax and HomeFax hold
		/// whatever callers assign.
		/// </summary>
		public string GetPrimaryFaxNumber()
		{
			if (!string.IsNullOrEmpty(Fax))
			{
				return Fax;
			}

			if (!string.IsNullOrEmpty(OtherFax))
			{
				return OtherFax;
			}

			return !string.IsNullOrEmpty(HomeFax) ? HomeFax : string.Empty;
		}

	}
}
