using NLog;
using ReactiveUI;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Browser;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Chat;
using CYTEREN.UI.ViewModels.Dialogs.Settings.ExpertMode;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Extras;
using CYTEREN.UI.ViewModels.Dialogs.Settings.FunctionKeyEditor;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Overview;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Personalization;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Telephony;
using CYTEREN.UI.ViewModels.Dialogs.Settings.UserAccount;
using CYTEREN.UI.Views.Dialogs.Settings;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings
{
	/// <summary>
	/// The settings view model.
	/// </summary>
	public class SettingsViewModel : DialogViewModel
	{
		/// <summary>
		/// The current logger.
		/// </summary>
		private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

		/// <summary>
		/// The reference to the overview uri.
		/// </summary>
		public readonly Uri ImageUriOverview = ImageManager.GetImageUri("arrow_left.svg", ImageCategory.Common);

		/// <summary>
		/// The dialog service.
		/// </summary>
		private readonly IDialogService _dialogService;

		/// <summary>
		/// The dispose state.
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Indicates if the settings was opened with a start category.
		/// </summary>
		private readonly bool _hasStartCategory;

		/// <summary>
		/// The settings overview view model.
		/// </summary>
		private readonly SettingsOverviewViewModel _overviewViewModel;

		/// <summary>
		/// Gets the category view model list.
		/// </summary>
		private List<SettingsCategoryViewModel> _categoryViewModels;

		/// <summary>
		/// Gets the confirm navigate overview in-/output.
		/// </summary>
		public ReactiveUI.Interaction<Func<System.Windows.Window, bool?>, bool?> ConfirmNavigateOverview { get; } = new();

		/// <inheritdoc />
		public override DialogType DialogType => DialogType.Overlapped;

		/// <inheritdoc />
		public override DialogProperties? DialogProperties => new()
		{
			Title = Localization.LocalizationResource.CommonSettings,
			Width = 1200,
			Height = 650
		};

		/// <summary>
		/// Gets or sets the current category.
		/// </summary>
		[ReactiveUI.Fody.Helpers.Reactive]
		public DisposableReactiveObject CurrentCategory { get; set; }

		/// <summary>
		/// Navigate to overview command.
		/// </summary>
		public ReactiveCommand<bool, Unit> NavigateOverviewCommand { get; }

		/// <summary>
		/// Creates a new setting view model instance.
		/// </summary>
		/// <param name="startCategory">The start category. If null, the overview is opened, else the category is opened.</param>
		/// <param name="startSection">The start section. If null, the first visible section is opened, else the section is opened.</param>
		/// <param name="dialogService">The dialog service.</param>
		public SettingsViewModel(SettingsCategory? startCategory = default, SettingsSection? startSection = default, IDialogService dialogService = default)
		{
			// initialize
			_dialogService = dialogService ?? Splat.Locator.Current.GetService<IDialogService>();
			// Opened with a start category, the dialog acts as a shortcut: the overview command
			// stays disabled, and leaving the category closes the dialog instead of returning to
			// the overview.
			_hasStartCategory = startCategory.HasValue;

			// Each category is created once here and disposed only in Dispose.
			_categoryViewModels = new List<SettingsCategoryViewModel>
			{
				new SettingsUserAccountViewModel(this),
				new SettingsTelephonyViewModel(this),
				new SettingsChatViewModel(this),
				new SettingsPersonalizationViewModel(this),
				new SettingsBrowserViewModel(this),
				new SettingsRedirectionViewModel(this),
				new SettingsFunctionKeyEditorViewModel(this),
				new SettingsExtrasViewModel(this),
				new SettingsExpertModeViewModel(this),
			};

			_overviewViewModel = new SettingsOverviewViewModel(this, _categoryViewModels);

			//navigate
			if (_hasStartCategory)
			{
				var category = startCategory!.Value;

				_logger.Debug($"Navigate to start category {category} and section {startSection}");
				Tracking.TrackMetrics("SettingsShortcut", category);

				// Blocks the constructor until navigation finishes. A category that is missing or
				// cannot be navigated to falls back to the overview.
				NavigateToCategoryAsync(category, startSection).Await();
			}
			else
			{
				CurrentCategory = _overviewViewModel;
			}

			// create navigate overview command
			var isOverviewCommandActive = this
				.WhenAnyValue(x => x.CurrentCategory)
				.Select(category => category is SettingsCategoryViewModel && !_hasStartCategory);
			// Enabled only while a category rather than the overview is shown, and only when no
			// start category was given.
			NavigateOverviewCommand = ReactiveCommand
				.CreateFromTask<bool>(NavigateToOverviewAsync, isOverviewCommandActive);
		}

		/// <summary>
		/// Navigates to a specific category without an overview.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="section">The section.</param>
		public async Task NavigateToCategoryAsync(SettingsCategory category, SettingsSection? section = default)
		{
			Tracking.TrackMetrics("EditSettings", category);

			// SingleOrDefault throws if two categories share the same Category value.
			var categoryViewModel = _categoryViewModels.SingleOrDefault(c => c.Category == category);
			if (categoryViewModel is not null
				&& categoryViewModel.CanNavigate())
			{
				_logger.Debug($"Navigate to category {category}");
				categoryViewModel.SelectSection(section);
				CurrentCategory = categoryViewModel;
			}
			else
			{
				// Passes false because nothing has been edited yet, so no save prompt is needed.
				await NavigateToOverviewAsync(false);
			}
		}

		/// <summary>
		/// Navigates to the overview or closes this instance.
		/// </summary>
		/// <param name="checkChangedSettings">Indicates if saving, taking over the changed settings should be offered.</param>
		/// <param name="wasSaved">Indicates if the changed settings were saved.</param>
		public async Task NavigateToOverviewOrCloseAsync(bool checkChangedSettings, bool wasSaved)
		{
			if (_hasStartCategory)
			{
				await CloseAsync(wasSaved);
			}
			else
			{
				await NavigateToOverviewAsync(checkChangedSettings);
			}
		}

		/// <summary>
		/// Navigates to the overview.
		/// </summary>
		/// <param name="checkChangedSettings">Indicates if saving, taking over the changed settings should be offered.</param>
		private async Task NavigateToOverviewAsync(bool checkChangedSettings)
		{
			_logger.Debug("Navigate to overview");

			// Returns early when the save path handled the category (saved after confirmation, or
			// exclusive change executed). Otherwise, including a cancelled prompt or an unchanged
			// category, it switches to the overview.
			if (checkChangedSettings
				&& CanCheckForChangedSettings(out var categoryViewModel)
				&& await SaveCategoryAsync(categoryViewModel!))
			{
				return;
			}

			CurrentCategory = _overviewViewModel;
		}

		/// <summary>
		/// Closes this dialog with a save check.
		/// </summary>
		/// <param name="wasSaved">Indicates if the changed settings were saved.</param>
		private async Task CloseAsync(bool wasSaved)
		{
			_logger.Debug("Close settings");

			// A save already done by the caller skips the changed-settings check.
			if (!wasSaved
				&& CanCheckForChangedSettings(out var categoryViewModel)
				&& await SaveCategoryAsync(categoryViewModel!))
			{
				return;
			}

			CloseDialog(wasSaved);
		}

		/// <summary>
		/// Saves this category after exclusive changes or offers save in general changes.
		/// </summary>
		/// <param name="categoryViewModel">The category view model.</param>
		private async Task<bool> SaveCategoryAsync(SettingsCategoryViewModel categoryViewModel)
		{
			// Plain changes are saved only after an explicit confirm. A cancelled (false) or
			// closed (null) prompt returns false, so the caller continues without saving.
			// Exclusive changes run without a prompt. Any other state returns false.
			switch (categoryViewModel.GetChangedState())
			{
				case SettingsChangedState.Changed:
					if (await ConfirmOverviewNavigationAsync() is true)
					{
						await categoryViewModel.SaveAsync();
						return true;
					}
					break;
				case SettingsChangedState.ChangedExclusive:
					await categoryViewModel.ExecuteChangedExclusiveAsync();
					return true;
			}

			return false;
		}

		/// <summary>
		/// Receives a interaction method to ask for confirmation to navigate.
		/// </summary>
		/// <returns>True by confirm, false by cancel, null by closed.</returns>
		private async Task<bool?> ConfirmOverviewNavigationAsync()
		{
			// The interaction handler supplies the owner window; the message box result is passed
			// back unchanged.
			return await ConfirmNavigateOverview.Handle(ShowConfirmNavigateToOverviewMessage);
		}

		/// <summary>
		/// Shows the message for confirm overview navigation.
		/// </summary>
		/// <param name="owner">The owner of the message.</param>
		private bool? ShowConfirmNavigateToOverviewMessage(System.Windows.Window owner)
		{
			return _dialogService.ShowMessage(Localization.LocalizationResource.SaveChangesMessage, string.Empty, owner, Localization.LocalizationResource.CommonSave);
		}

		/// <summary>
		/// Indicates if the current category and category view model can check for changed settings.
		/// </summary>
		/// <param name="categoryViewModel">The category view model.</param>
		/// <returns><c>True</c> if the current category is a category view model, else <c>False</c>.</returns>
		private bool CanCheckForChangedSettings(out SettingsCategoryViewModel? categoryViewModel)
		{
			var hasCategoryViewModel = CurrentCategory is not null;
			// Only null is excluded; any non-null CurrentCategory is cast to
			// SettingsCategoryViewModel.
			categoryViewModel = hasCategoryViewModel ? (SettingsCategoryViewModel)CurrentCategory! : null;
			return hasCategoryViewModel;
		}

		/// <summary>
		/// Dispose this instance.
		/// </summary>
		/// <param name="disposing"><c>True</c> if explicitly disposed, else <c>False</c>.</param>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				// Dispose managed state (managed objects)
				if (disposing)
				{
					NavigateOverviewCommand?.Dispose();

					_overviewViewModel?.Dispose();
					_categoryViewModels.ForEach(settingOverviewTab => settingOverviewTab.Dispose());

					CurrentCategory?.Dispose();

					// Cleared after disposal so later access finds null.
					_categoryViewModels = default;
					CurrentCategory = default;
				}

				_disposed = true;
			}

			base.Dispose(disposing);
		}
	}
}
