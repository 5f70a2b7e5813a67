/*
 * Wraps an address book attribute and exposes its value, display name and validation errors
 * through it. The ErrorsChanged and PropertyChanged events of the wrapped attribute are re-raised
 * with this object as the sender. The display key of the attribute is mapped to the display type
 * that contact searches filter on.
 */
using System.Collections;
using System.ComponentModel;
using CYTEREN.Domain.Models.Uci.AddressBook;
using Attribute = IO.Swagger.Model.Attribute;

namespace CYTEREN.Domain.Services.Contact.Models;

/// <summary>An attribute of a contact card; its value is checked as it is typed (an e-mail address must be valid).</summary>
public class OneHubContactAttribute : INotifyDataErrorInfo, INotifyPropertyChanged
{
    private readonly AddressBookAttribute _attribute;

    internal OneHubContactAttribute(AddressBookAttribute attribute)
    {
        _attribute = attribute;
        // The handlers are attached once, in the constructor, and are not detached.
        _attribute.ErrorsChanged += (_, e) => ErrorsChanged?.Invoke(this, e);
        _attribute.PropertyChanged += (_, e) => PropertyChanged?.Invoke(this, e);
    }

    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Any display key not listed here maps to Text.
    /// </summary>
    public OneHubContactDisplayType ContactDisplayType => _attribute.DisplayKey switch
    {
        Attribute.DisplayKeyEnum.NAME => OneHubContactDisplayType.DisplayTextFirst,
        Attribute.DisplayKeyEnum.SURNAME => OneHubContactDisplayType.DisplayTextLast,
        Attribute.DisplayKeyEnum.PHONENUMBER => OneHubContactDisplayType.TELEPHONE,
        Attribute.DisplayKeyEnum.OFFICEPHONENUMBER => OneHubContactDisplayType.TELEPHONE_WORK,
        Attribute.DisplayKeyEnum.PRIVATEPHONENUMBER => OneHubContactDisplayType.TELEPHONE_PRIVATE,
        Attribute.DisplayKeyEnum.MOBILEPHONENUMBER => OneHubContactDisplayType.TELEPHONE_MOBILE,
        Attribute.DisplayKeyEnum.EMAIL => OneHubContactDisplayType.EMAIL,
        _ => OneHubContactDisplayType.Text
    };

    public bool HasErrors => _attribute.HasErrors;
    public string I18NDisplayName => _attribute.I18nDisplayName;

    /// <summary>
    /// Reads and writes go straight to the wrapped attribute, and no value is kept here.
    /// </summary>
    public string Value
    {
        get => _attribute.Value;
        set => _attribute.Value = value;
    }

    public IEnumerable GetErrors(string? propertyName) => _attribute.GetErrors(propertyName);
}
