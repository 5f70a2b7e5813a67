namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Extras.Dialogs.Controls;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.UI.Models;
using CYTEREN.Domain.Services.Outlook.Models;

/// <summary>
/// Represents a view model for a contact folder in settings.
/// </summary>
public class SettingsExtrasContactFolderViewModel : DisposableReactiveObject
{
    #region Fields 

    private readonly ContactFolderEx _contactFolder;

    #endregion

    #region Properties 

    /// <summary>
    /// Starts from the folder's own flag. Toggling it changes only this view model, never the
    /// wrapped folder.
    /// </summary>
    [Reactive] public bool IsPreferred { get; set; }

    /// <summary>
    /// The null-forgiving operator hides a null Id or DisplayName, so both can still be null at
    /// runtime.
    /// </summary>
    public string Id => _contactFolder.Id!;

    public string DisplayName => _contactFolder.DisplayName!;

    #endregion

    #region Lifecycle 
    
    /// <summary>
    /// Initializes a new instance of the SettingsExtrasContactFolderViewModel class.
    /// </summary>
    /// <param name="contactFolder">The ContactFolderEx object representing the contact folder to be viewed.</param>
    public SettingsExtrasContactFolderViewModel(ContactFolderEx contactFolder)
    {
        #region Field Assignment 

        _contactFolder = contactFolder;

        #endregion

        #region Properties 
        
        IsPreferred = contactFolder.IsPreferred;
        
        #endregion
    }
    #endregion
}
