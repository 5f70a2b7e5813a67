/*
 * A dialog view model that makes the user choose a new password and sends it to the users REST
 * service. Five validation rules run on the two entry fields: at least 8 characters, the
 * confirmation matches, the new password differs from the password passed to the constructor, and
 * a server-failure rule shown on both fields. SubmitAsyncEx clears that failure flag, sends the
 * request, and either sets the failure flag or sets DialogResult to Primary. Dispose releases the
 * rule subscriptions before the base dispose.
 */
using System;
using System.Reactive.Linq;
using System.Security;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using Splat;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels.Dialogs
{
	public class ChangePasswordRequiredViewModel : ValidateDialogViewModel
	{
		#region public fields

		#endregion

		#region public properties

		[Reactive]
		public string? NewPassword { get; set; }

		[Reactive]
		public string? ConfirmNewPassword { get; set; }

		[Reactive]
		public bool TryChangePassword { get; set; }

		[Reactive]
		public bool ChangePasswordFailed { get; set; }

		[Reactive]
		public Models.Dialogs.DialogResult? DialogResult { get; private set; }

		#endregion

		#region constructors

		public ChangePasswordRequiredViewModel(SecureString securedPassword, IRestUsersService? restUsersService = null)
		{
			// An injected service wins; when none is given, it is resolved from the Splat locator.
			_restUsersService = restUsersService ?? Splat.Locator.Current.GetService<IRestUsersService>();

			// Two nulls also compare equal, so the rule holds while both fields are still empty.
			var confirmPasswordValid =
				this
					.WhenAnyValue(x => x.NewPassword, x => x.ConfirmNewPassword,
						(password, confirmPassword) => password == confirmPassword);

			// The SecureString is captured by the lambda and turned back into a plain string on
			// each change of NewPassword.
			var newPasswordValid =
				this.WhenAnyValue(x => x.NewPassword, newPassword =>
					newPassword != PasswordEncryption.StringFromSecureString(securedPassword));

			var changePasswordFailed = this.WhenAnyValue(x => x.ChangePasswordFailed);

			// For a null password, `password?.Length >= 8` is null compared with 8, which is
			// false, so the rule fails; "abcdefg" (7 characters) also fails and "abcdefgh" passes.
			_newPasswordValidation =
				this.ValidationRule(
					vm => vm.NewPassword,
					password => password?.Length >= 8,
					_ => string.Format(LocalizationResource.CommonValidationPasswordLength, 8));

			_passwordsEqualValidation = this.ValidationRule(
				viewModel => viewModel.ConfirmNewPassword, confirmPasswordValid,
				LocalizationResource.CommonValidationPasswordsMustMatch);

			// This rule and the next one watch the same ChangePasswordFailed stream, so one failed
			// request marks both fields with the same message.
			_newPasswordFailedValidation =
				this.ValidationRule(vm => vm.NewPassword, changePasswordFailed, changePasswordFailed => !changePasswordFailed,
					_ => LocalizationResource.ChangePasswordRequiredValidationChangePasswordFailed);

			_confirmNewPasswordFailedValidation =
				this.ValidationRule(vm => vm.ConfirmNewPassword, changePasswordFailed,
					changePasswordFailed => !changePasswordFailed,
					_ => LocalizationResource.ChangePasswordRequiredValidationChangePasswordFailed);

			_passwordDifferValidation = this.ValidationRule(
				viewModel => viewModel.NewPassword, newPasswordValid,
				LocalizationResource.ChangePasswordRequiredValidationNewPasswordMustDiffer);
		}

		#endregion

		#region private methods

		#endregion private methods

		#region usercontrol events

		/// <summary>
		/// Fire if Commit Button was clicked
		/// </summary>
		protected override async Task<bool> SubmitAsyncEx()
		{
			// The flag is reset before the request so that a failure from an earlier attempt stops
			// showing while the new one runs.
			TryChangePassword = true;
			ChangePasswordFailed = false;

			// The null-forgiving operator means NewPassword must be set before submit is reached.
			var securedNewPassword = PasswordEncryption.StringToSecureString(NewPassword!);
			var result = await _restUsersService.ChangePasswordAsync(securedNewPassword);

			// A false result makes both failure rules invalid, and DialogResult keeps its previous
			// value.
			ChangePasswordFailed = !result;
			TryChangePassword = false;
			if (result)
			{
				DialogResult = Models.Dialogs.DialogResult.Primary;
			}

			return result;
		}

		#endregion

		#region protected methods

		protected override void Dispose(bool disposing)
		{
			// The guard releases the rules only once, while base.Dispose is still called on every
			// call.
			if (!_disposed)
			{
				if (disposing)
				{
					_newPasswordValidation?.Dispose();
					_passwordsEqualValidation?.Dispose();
					_newPasswordFailedValidation?.Dispose();
					_confirmNewPasswordFailedValidation?.Dispose();
					_passwordDifferValidation?.Dispose();
				}

				_disposed = true;
			}

			base.Dispose(disposing);
		}

		#endregion

		#region private readonly fields

		private readonly IRestUsersService _restUsersService;
		private bool _disposed;

		private readonly IDisposable? _newPasswordValidation;
		private readonly IDisposable? _passwordsEqualValidation;
		private readonly IDisposable? _newPasswordFailedValidation;
		private readonly IDisposable? _confirmNewPasswordFailedValidation;
		private readonly IDisposable? _passwordDifferValidation;

		#endregion
	}
}
