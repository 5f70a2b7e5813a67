/*
 * Copies the category, title, description and icon of a settings category when it is constructed,
 * so the overview tab shows that snapshot and does not see later changes.
 */
namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Overview.Controls;

using System;
using Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;

public class SettingsOverviewTabViewModel
{
    #region Properties 

    public SettingsCategory SettingsCategory { get; }

    public string Title { get; }

    public string Description { get; }

    public Uri ImageUri { get; }

    #endregion 

    #region Lifecycle

    public SettingsOverviewTabViewModel(SettingsCategoryViewModel settingsCategoryViewModel)
    {
        #region Properties 

        SettingsCategory = settingsCategoryViewModel.Category;

        Title = settingsCategoryViewModel.Title;

        Description = settingsCategoryViewModel.Description;

        ImageUri = settingsCategoryViewModel.ImageUri;

        #endregion 
    }

    #endregion
}
