namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Extras.Dialogs;

using System;
using System.Linq;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using Controls;
using DynamicData;
using Localization;
using Microsoft.Win32;
using NLog;
using ReactiveUI;
using CYTEREN.Domain.Services.Outlook;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Utils.Extensions;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using CYTEREN.UI.Services.Dialogs.Models;

public class SettingsExtrasContactFoldersViewModel : DialogViewModel
{
  #region Fields

  private readonly IOutlookService _outlookService;
  private bool _disposed;
  private readonly IDisposable _cleanUp;
  private readonly Logger _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
  private readonly ReadOnlyObservableCollection<SettingsExtrasContactFolderViewModel> _contactFolderViewModels;

  #endregion

  #region Properties 

  /// <inheritdoc />
  public override DialogType DialogType => DialogType.OverlappedClose;

  /// <inheritdoc />
  public override DialogProperties? DialogProperties => new()
  {
    Title = LocalizationResource.CommonManageFolders,
    Width = 680,
    Height = 467
  };

  public ReadOnlyObservableCollection<SettingsExtrasContactFolderViewModel> ContactFolderViewModels
  {
    get { return _contactFolderViewModels; }
  }

  #endregion 

  #region Lifecycle

  public SettingsExtrasContactFoldersViewModel(IOutlookService? outlookService = null)
  {
#if WINDOWS
      #region Services 

      _outlookService = outlookService ?? Locator.Current.GetService<IOutlookService>()!;

      #endregion 

      #region Subscriptions

      // Subscribe to the cached contact folders using manual disposal for DynamicData streaming.
      // We avoid takeUntil() because it doesn't work with async event handlers - the result is
      // only yielded after the subscriber appears complete from the caller's perspective.
      // Since this class is designed for manual lifecycle management via Dispose(), we use
      // a dedicated IDisposable field and dispose it explicitly in our Dispose() method.
      var cachedContactFoldersSubscribe = _outlookService.CachedContactFolders()
          .Transform(f => new SettingsExtrasContactFolderViewModel(f))
          .Bind(out _contactFolderViewModels)
          .DisposeMany()
          .SubscribeWithErrorLogging(_logger, "Error in cached contact folders observable pipeline");

      // Store subscription for disposal in Dispose method
      _cleanUp = Disposable.Create(() => cachedContactFoldersSubscribe.Dispose());

      #endregion
#endif
  }
  
  #endregion 
  
  #region Overrides 
  
  /// <inheritdoc />
  protected override bool SubmitEx()
  {
    var preferredFolderIds = _contactFolderViewModels
        .Where(f => f.IsPreferred)
        .Select(f => f.Id)
        .ToList();
    
    _outlookService.UpdatePreferredContactFolders(preferredFolderIds);
    
    return base.SubmitEx();
  }
  
  /// <inheritdoc />
  protected override void Dispose(bool disposing)
  {
    if (_disposed is false)
    {
      if (disposing)
      {
        // Dispose managed resources.
        _cleanUp?.Dispose();
      }

      _disposed = true;
    }

    base.Dispose(disposing);
  }
  
  #endregion 
}
