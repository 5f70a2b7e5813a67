/*
 * Wraps a generated REST Attribute as a bindable address book field. The getters return empty
 * values while no Attribute is held, and setting Name, Value or AdditionalValues creates one on
 * demand. Setting Value stores it, validates it and raises PropertyChanged. Validation keeps one
 * message list for the whole object: it is cleared on each Value change and filled when a
 * non-empty Value on an EMAIL attribute fails the mail check. ErrorsChanged then reports the
 * result, so a containing block can recompute its own error state.
 */
using IO.Swagger.Model;
using CYTEREN.Localization;
using CYTEREN.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Attribute = IO.Swagger.Model.Attribute;

namespace CYTEREN.Domain.Models.Uci.AddressBook
{
    public class AddressBookAttribute : INotifyDataErrorInfo, INotifyPropertyChanged
    {
	    private Attribute _attribute;

		/// <summary>
		/// Name of the the attribute e.g. ippbx, contact, device 
		/// </summary>
		public string Name
		{
			get => _attribute == null ? string.Empty : _attribute.Name;
			set
			{
				if (_attribute == null)
				{
					_attribute = new Attribute();
				}
				_attribute.Name = value;
			}
		}

		/// <summary>
		/// GetEnumMemberAttrValue of the attribute e.g. displaryKeys, I18nDisplayName, Value 
		/// </summary>
		public string DisplayKeyValue
		{
			// Returns the string in the DisplayKey member's EnumMember attribute, that is, its
			// serialized name rather than the C# member name.
			get => _attribute == null ? string.Empty : GetEnumMemberAttrValue(_attribute.DisplayKey);
			set { }
		}

		public Attribute.DisplayKeyEnum DisplayKey
		{
			get => _attribute.DisplayKey;
			set => _attribute.DisplayKey = value;
		}

		/// <summary>
		/// I18nDisplayName of the the attribute e.g. "displaryKeys", "I18nDisplayName"	, "Value" 
		/// </summary>
		public string I18nDisplayName
		{
			get => _attribute == null ? string.Empty : _attribute.I18nDisplayName;
			set => _attribute.I18nDisplayName = value; 
		}

		/// <summary>
		/// Value of the the attribute e.g. "de_DE", "Frank" 
		/// </summary>
		public string Value
		{
			get => _attribute == null ? string.Empty : _attribute.Value;
			set
			{
				if (_attribute == null)
				{
					_attribute = new Attribute();
				}
				_attribute.Value = value;
				ValidateValue(value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// AdditionalValues of the the attribute 
		/// </summary>
		public Dictionary<string, string> AdditionalValues
		{
			get => _attribute == null ? new Dictionary<string, string>() : _attribute.AdditionalValues;
			set
			{
				if (_attribute == null)
					_attribute = new Attribute();
				_attribute.AdditionalValues = value;
			} 
		}


		internal AddressBookAttribute(Attribute attribute)
		{
			_attribute = attribute;
		}

		/// <summary>
		/// Deep copy: a fresh Attribute is built from the source's getters, and AdditionalValues
		/// gets its own dictionary, so edits to the copy's map leave the source alone. A null map
		/// on the source becomes an empty one.
		/// </summary>
		internal AddressBookAttribute(AddressBookAttribute attr)
		{
			_attribute = new Attribute()
			{
				Name = attr.Name,
				DisplayKey = attr.DisplayKey,
				I18nDisplayName = attr.I18nDisplayName,
				Value = attr.Value
			};

			if (attr.AdditionalValues == null)
			{
				_attribute.AdditionalValues = new Dictionary<string, string>();
			}
			else
			{
				_attribute.AdditionalValues = new Dictionary<string, string>(attr.AdditionalValues);
			}
		}

		public string GetEnumMemberAttrValue(object enumVal)
		{
			// enumVal.ToString() gives the member name, and GetMember finds that field on
			// DisplayKeyEnum. The first EnumMemberAttribute's Value is returned, or null if the
			// member has none.
			var enumMemberAttributes = typeof(Attribute.DisplayKeyEnum).GetMember(enumVal.ToString())[0].GetCustomAttributes(false).OfType<EnumMemberAttribute>();
			return enumMemberAttributes.FirstOrDefault()?.Value;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		private readonly List<string> _errorMessages = new List<string>();
		public bool HasErrors => _errorMessages.Any();

		/// <summary>
		/// Errors are not tracked per property: every name, null included, gets the same list.
		/// </summary>
		public IEnumerable GetErrors(string propertyName)
		{
			return _errorMessages;
		}

		private void ValidateValue(string value)
		{
			ClearErrors();

			// Only EMAIL attributes are checked, and an empty value counts as valid.
			if (DisplayKey == Attribute.DisplayKeyEnum.EMAIL && 
			    !string.IsNullOrEmpty(Value) &&
			    !value.IsMailAddressValid())
			{
				AddError(nameof(Value), LocalizationResource.ValidationInvalidEmail);
			}

			// When an error was added, AddError has already raised ErrorsChanged. This call covers
			// the valid case, so listeners learn that earlier errors are gone.
			if (!HasErrors)
			{
				OnErrorsChanged(nameof(Value));
			}
		}

		private void AddError(string propertyName, string errorMessage)
		{
			_errorMessages.Add(errorMessage);
			OnErrorsChanged(propertyName);
		}

		private void ClearErrors()
		{
			_errorMessages.Clear();
		}

		private void OnErrorsChanged(string propertyName)
		{
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
    }
}
