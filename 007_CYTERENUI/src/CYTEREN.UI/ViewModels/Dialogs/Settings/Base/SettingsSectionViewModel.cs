/*
 * Base for a single settings section. By default it reports no changes, and SaveAsync runs the
 * DoAfterSave hook and returns true so the category moves on to the next section.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Base;

public abstract class SettingsSectionViewModel : DisposableReactiveValidationObject, IActivatableViewModel
{
    public AnchorViewModel Anchor { get; protected set; }
    public ViewModelActivator Activator { get; }
    public abstract SettingsSection SettingsSection { get; }

    protected SettingsSectionViewModel() : base(null)
    {
        Activator = new ViewModelActivator();
    }

    public virtual bool IsChanged() => false;

    public virtual async Task<bool> SaveAsync()
    {
        await DoAfterSave();
        return true;
    }

    /// <summary>
    /// The default hook persists all settings via SettingsManager.Save; overrides that skip the
    /// base call skip that persistence.
    /// </summary>
    protected virtual Task DoAfterSave()
    {
        SettingsManager.Save();
        return Task.CompletedTask;
    }
}
