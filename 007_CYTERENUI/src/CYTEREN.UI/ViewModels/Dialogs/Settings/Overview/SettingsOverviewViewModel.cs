/*
 * Builds the settings overview as one tab per given category, plus a command that navigates the
 * owning settings dialog to a chosen category. The command is disposed with this object.
 */
namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Overview;

using Base;
using Controls;
using Models;
using Models.Dialogs.Settings;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;

public class SettingsOverviewViewModel : DisposableReactiveObject
{
    #region Fields

    private bool _disposed;

    #endregion

    #region Properties

    public List<SettingsOverviewTabViewModel> SettingsOverviewTabs { get; }

    public ReactiveCommand<SettingsCategory, Unit> NavigateCommand { get; }

    #endregion

    #region Lifecycle

    public SettingsOverviewViewModel(SettingsViewModel settingsViewModel, IEnumerable<SettingsCategoryViewModel>? settingsCategoryViewModels)
    {
        #region Properties

        // A null sequence leaves SettingsOverviewTabs null; otherwise there is one tab per
        // category, in the given order.
        SettingsOverviewTabs = settingsCategoryViewModels?.Select(settingsCategoryViewModel => new SettingsOverviewTabViewModel(settingsCategoryViewModel)).ToList();

        #endregion

        #region Commands

        // The selected category is forwarded to settingsViewModel.NavigateToCategoryAsync, and the
        // command completes when that navigation task finishes.
        NavigateCommand = ReactiveCommand.CreateFromTask<SettingsCategory>(async settingsCategory => await settingsViewModel.NavigateToCategoryAsync(settingsCategory));

        #endregion
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        // The _disposed flag makes repeated Dispose calls dispose the command only once.
        if (!_disposed)
        {
            if (disposing)
            {
                // Dispose managed resources.
                NavigateCommand?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion
}
