/*
 * Base view model for one settings category that owns a list of section view models and drives
 * saving, cancelling and section selection. Save walks the changed sections in list order and
 * navigates back through the owning SettingsViewModel only when every one succeeds. Cancel
 * navigates back without saving. Validity flows from the IsValid subject into SaveCommand's
 * can-execute. Disposal tears down the commands and every section.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.ViewModels.Controls;
using Splat;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Base;

public abstract class SettingsCategoryViewModel : DisposableReactiveObject
{
    protected readonly Logger Logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    private readonly SettingsViewModel _settingsViewModel;
    private readonly IDialogService _dialogService;
    private bool _disposed;

    public abstract SettingsCategory Category { get; }
    public abstract string Title { get; }
    public abstract string Description { get; }
    public abstract Uri ImageUri { get; }

    [Reactive]
    public List<SettingsSectionViewModel> SettingSections { get; protected set; }
    [Reactive]
    public SettingsSectionViewModel SelectedAnchor { get; set; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    /// <summary>
    /// A replay buffer of one hands any late subscriber, such as SaveCommand's can-execute, the
    /// latest validity value instead of waiting for the next push.
    /// </summary>
    protected ISubject<bool> IsValid { get; } =  new ReplaySubject<bool>(1);

    protected SettingsCategoryViewModel(SettingsViewModel settingsViewModel, IDialogService dialogService = null)
    {
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
        _settingsViewModel = settingsViewModel;
        SettingSections = [];
        // Seeded before SaveCommand is built so the command starts enabled until a subclass pushes
        // false.
        IsValid.OnNext(true);
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync, IsValid.AsObservable());
        CancelCommand = ReactiveCommand.CreateFromTask(CancelAsync);
    }

    public virtual async Task SaveAsync()
    {
        // Only sections reporting changes are saved. A section returning false stops the loop
        // without navigating, so the dialog stays open while earlier sections keep their saved
        // state.
        foreach (var anchor in SettingSections.Where(anchor => anchor.IsChanged()))
        {
            try
            {
                if (!await anchor.SaveAsync())
                {
                    return;
                }
            }
            catch (Exception e)
            {
                // An exception is logged and its message is shown in an error dialog. The method
                // then returns without navigating, just like a false result.
                Logger.Error(e);
                _dialogService.ShowMessage(LocalizationResource.CommonError, e.Message, null, null, null!);
                return;
            }
        }
        // Reached only when all changed sections saved, or when none changed.
        await NavigateOverviewAsync(true);
    }

    public virtual async Task CancelAsync()
    {
        await NavigateOverviewAsync(false);
    }

    public virtual SettingsChangedState GetChangedState()
    {
        // The null check matters because Dispose sets SettingSections to null.
        return SettingSections is not null && SettingSections.Any(anchor => anchor.IsChanged()) ? SettingsChangedState.Changed : SettingsChangedState.NotChanged;
    }

    public virtual Task ExecuteChangedExclusiveAsync()
    {
        return Task.CompletedTask;
    }

    public virtual bool CanNavigate() => true;

    /// <summary>
    /// A null argument selects the first section. Otherwise Single must find exactly one match;
    /// zero or several matches throw and fall back to the first section. An empty list yields a
    /// null anchor.
    /// </summary>
    public void SelectSection(SettingsSection? settingsSection = default)
    {
        if (settingsSection is null)
        {
            SelectedAnchor = SettingSections.FirstOrDefault();
        }
        else
        {
            try
            {
                SelectedAnchor = SettingSections.Single(settingsSectionViewModel => settingsSectionViewModel.SettingsSection == settingsSection);
            }
            catch (Exception)
            {
                SelectedAnchor = SettingSections.FirstOrDefault();
            }
        }
    }

    private async Task NavigateOverviewAsync(bool wasSaved)
    {
        // Save and cancel both end here, differing only in the wasSaved flag.
        await _settingsViewModel.NavigateToOverviewOrCloseAsync(false, wasSaved);
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Free managed objects here.
                SaveCommand?.Dispose();
                CancelCommand?.Dispose();
                // Each section is disposed before the list is dropped, which is why readers of
                // SettingSections guard against null.
                SettingSections?.ForEach(anchor => anchor?.Dispose());
                SettingSections = null;
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
