using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.ViewModels.Dialogs.Settings.UserAccount.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.UserAccount
{
	/// <summary>
	/// The settings user account view model.
	/// </summary>
	public class SettingsUserAccountViewModel : SettingsCategoryViewModel
	{
		/// <summary>
		/// The dispose state.
		/// </summary>
		private bool _disposed;

		/// <inheritdoc />
		public override SettingsCategory Category => SettingsCategory.UserAccount;

		/// <inheritdoc />
		public override string Title => LocalizationResource.SettingsUserAccountTitle;

		/// <inheritdoc />
		public override string Description => LocalizationResource.SettingsUserAccountDescription;

		/// <inheritdoc />
		public override Uri ImageUri => ImageManager.GetImageUri("account.svg", ImageCategory.Common);

		/// <summary>
		/// Creates a new settings user account view model instance.
		/// </summary>
		/// <param name="settingsViewModel">The parent view model.</param>
		public SettingsUserAccountViewModel(SettingsViewModel settingsViewModel)
			: base(settingsViewModel)
		{
			// The credentials section is held in a local before being added to the list, so both
			// sections are created on every construction.
			var userAccountCredentialsViewModel = new SettingsUserAccountCredentialsViewModel();

			// Sections are fixed here: the profile section first, then the credentials section.
			SettingSections = new List<Base.SettingsSectionViewModel>
			{
				new SettingsUserAccountProfileViewModel(),
				userAccountCredentialsViewModel
			};
		}

		/// <inheritdoc />
		public override async Task SaveAsync()
		{
			// Saving adds nothing for this category and leaves all work to the base class.
			await base.SaveAsync();
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_disposed = true;
			}

			// The base disposal runs on every call, even after the flag is set, so repeated
			// disposal reaches the base each time.
			base.Dispose(disposing);
		}
	}
}
