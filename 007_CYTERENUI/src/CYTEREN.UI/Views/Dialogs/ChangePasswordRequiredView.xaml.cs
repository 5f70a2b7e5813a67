/*
 * Runs a modal password-change dialog. On activation it binds the view model's submit and cancel
 * commands to the two buttons, and it mirrors TryChangePassword into the change-password button's
 * loading state. It closes the window once the view model publishes a DialogResult. Every binding
 * is disposed on deactivation. The explicit IDialogView members forward to the underlying Window,
 * so callers can position, show, hide and close the dialog through the interface alone.
 */
using ReactiveUI;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.ViewModels.Dialogs;
using CYTEREN.UI.Views.Dialogs.Base;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Interop;

namespace CYTEREN.UI.Views.Dialogs
{
    public partial class ChangePasswordRequiredView : ReactiveWindow<ChangePasswordRequiredViewModel>, IDialogView
    {
        public Lazy<WindowInteropHelper> InteropHelper { get; }

        public ChangePasswordRequiredView()
        {
            // The helper is created here in the constructor, and the Lazy only ever returns that
            // same instance.
            InteropHelper = new Lazy<WindowInteropHelper>(new WindowInteropHelper(this));

            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // WhereNotNull skips the unset initial value, so the window stays open until the
                // view model assigns a result.
                ViewModel!.WhenAnyValue(x => x.DialogResult)
                    .WhereNotNull()
                    .Subscribe(dialogResult =>
                    {
                        // Only Primary maps to true. Any other result, such as a cancel, makes
                        // ShowDialog return false to the caller.
                        DialogResult = dialogResult == Models.Dialogs.DialogResult.Primary;

                        Close();
                    }).DisposeWith(disposable);

                this.BindCommand(
                        ViewModel,
                        viewModel => viewModel.SubmitAsyncCommand,
                        view => view.ButtonChangePassword)
                    .DisposeWith(disposable);

                this.BindCommand(
                        ViewModel,
                        viewModel => viewModel.CancelCommand,
                        view => view.ButtonCancel)
                    .DisposeWith(disposable);

                // The button shows its loading state while TryChangePassword is true, which gives
                // feedback while the asynchronous submit runs.
                this.OneWayBind(
                        ViewModel,
                        viewModel => viewModel.TryChangePassword,
                        view => view.ButtonChangePassword.IsLoading)
                    .DisposeWith(disposable);

                // DataContext follows ViewModel, so plain XAML bindings see the same view model,
                // including after it is replaced.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(disposable);
            });
        }

        #region IDialogView implementation

        /// <summary>
        /// These are explicit implementations, so each one simply forwards to the Window member of
        /// the same name without clashing with it.
        /// </summary>
        Window IDialogView.Owner
        {
            get => Owner;
            set => Owner = value;
        }

        WindowState IDialogView.WindowState
        {
            get => WindowState;
            set => WindowState = value;
        }

        WindowStartupLocation IDialogView.WindowStartupLocation
        {
            get => WindowStartupLocation;
            set => WindowStartupLocation = value;
        }

        double IDialogView.Left
        {
            get => Left;
            set => Left = value;
        }

        double IDialogView.Top
        {
            get => Top;
            set => Top = value;
        }

        Rect IDialogView.RestoreBounds => RestoreBounds;

        bool IDialogView.IsActive => IsActive;

        void IDialogView.Show() => Show();

        bool? IDialogView.ShowDialog() => ShowDialog();

        void IDialogView.Close() => Close();

        void IDialogView.Hide() => Hide();

        #endregion
    }
}
