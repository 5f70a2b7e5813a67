/*
 * Manages the settings section that chooses the folder for received chat files. The folder path is
 * loaded from SettingsManager.Settings on each activation and can be changed through a folder
 * picker supplied by the dialog service. On save, the path is written both to the settings and to
 * the chat service. Callers may pass in the services; otherwise the constructor resolves them from
 * Splat's Locator.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Chat.Controls;

public class SettingsChatReceiveFilesViewModel : SettingsSectionViewModel
{
    private readonly IDialogService _dialogService;
    private readonly IChatService _chatService;

    #region member

    [Reactive] public string ReceivedFilesFolder { get; set; }
    public override SettingsSection SettingsSection => SettingsSection.ChatReceiveFiles;

    public ICommand CommandChangeReceiveFilesDirectory { get; }

    #endregion member

    #region lifecycle

    public SettingsChatReceiveFilesViewModel(IDialogService? dialogService = null, IChatService? chatService = null)
    {
        // When no service is passed, it is taken from Locator.Current.
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>()!;
        _chatService = chatService ?? Locator.Current.GetService<IChatService>()!;

        Anchor = new AnchorViewModel(LocalizationResource.CommonReceiveFiles,
                                     ImageManager.GetImageUri("paperclip.svg", ImageCategory.Chat));

        this.WhenActivated((CompositeDisposable disposable) =>
                           {
                               ReceivedFilesFolder = SettingsManager.Settings.ReceivedFilesFolder;
                           });

        // Each time the command executes, it runs ChangeReceiveFilesDirectory synchronously.
        CommandChangeReceiveFilesDirectory = ReactiveCommand.Create(ChangeReceiveFilesDirectory);
    }

    #endregion lifecycle

    #region public

    public override bool IsChanged()
    {
        if (ReceivedFilesFolder != SettingsManager.Settings.ReceivedFilesFolder)
        {
            return true;
        }

        return base.IsChanged();
    }

    public override async Task<bool> SaveAsync()
    {
        SettingsManager.Settings.ReceivedFilesFolder = ReceivedFilesFolder;
        // Besides the stored setting, the chat service also receives the new folder through
        // SetReceivedFilesFolder.
        _chatService.SetReceivedFilesFolder(ReceivedFilesFolder);

        return await base.SaveAsync();
    }

    #endregion public

    #region private

    private void ChangeReceiveFilesDirectory()
    {
        try
        {
            // A null or empty result from the picker leaves the current folder unchanged.
            var folderPath = _dialogService.GetFolderPathDialog();
            if (!string.IsNullOrEmpty(folderPath))
            {
                ReceivedFilesFolder = folderPath;
            }
        }
        catch (Exception)
        {
            // Any exception from the dialog is swallowed, and the folder is reset to
            // Models.Settings.DefaultReceivedFilesFolder.
            ReceivedFilesFolder = Models.Settings.DefaultReceivedFilesFolder;
        }
    }

    #endregion private
}
