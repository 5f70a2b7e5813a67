#pragma warning disable 1591

using ReactiveUI;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Views.Widgets.CallList.Dialogs {
    
    
    /// <summary>
    /// EditQueueListEntryCommentView
    /// </summary>
    public partial class EditQueueListEntryCommentView : ReactiveUI.ReactiveUserControl<CYTEREN.UI.ViewModels.Widgets.Queue.Dialogs.EditQueueListEntryCommentDialogModel>, System.Windows.Markup.IComponentConnector {
        
        internal EditQueueListEntryCommentView WindowEditCallListEntryComment;
        internal System.Windows.Controls.TextBox TextBoxComment;
        internal System.Windows.Controls.TextBlock TextBlockCommentLength;
        internal System.Windows.Controls.Button ButtonClearComment;
        internal System.Windows.Controls.Button ButtonSave;
        internal System.Windows.Controls.Button ButtonCancel;
        private bool _contentLoaded;
        
        public EditQueueListEntryCommentView() {
            this.InitializeComponent();
            ReactiveUI.ViewForMixins.WhenActivated(this, disposable => {
                // Set Focus
                System.Windows.Input.FocusManager.SetFocusedElement(this, this.TextBoxComment);
                // Add Command Bindings
                this.BindCommand(ViewModel, viewModel => viewModel.ClearCommentCommand, view => view.ButtonClearComment).DisposeWith(disposable);
                this.BindCommand(ViewModel, viewModel => viewModel.SubmitCommand, view => view.ButtonSave).DisposeWith(disposable);
                this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel).DisposeWith(disposable);
                // Add Bindings
                this.OneWayBind(ViewModel, viewModel => viewModel.IsEdit, view => view.ButtonClearComment.Visibility).DisposeWith(disposable);
                this.Bind(ViewModel, viewModel => viewModel.Comment, view => view.TextBoxComment.Text).DisposeWith(disposable);
                this
                    .WhenAnyValue(
                        x => x.TextBoxComment.Text,
                        x => x.TextBoxComment.MaxLength,
                        (comment, maxLength) => string.Format(CYTEREN.Localization.LocalizationResource.EditCallListEntryCommentLength, comment.Length, maxLength.ToString()))
                    .BindTo(this, x => x.TextBlockCommentLength.Text)
                    .DisposeWith(disposable);
            });
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.8.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/CYTEREN App;component/views/widgets/calllist/dialogs/editqueuelistentrycommentview.x" +
                    "aml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Views\Widgets\CallList\Dialogs\EditQueueListEntryCommentView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.8.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Style", "IDE1006:Benennungsstile", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Component Connector")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.WindowEditCallListEntryComment = ((EditQueueListEntryCommentView)(target));
                return;
            case 2:
                this.TextBoxComment = ((System.Windows.Controls.TextBox)(target));
                return;
            case 3:
                this.TextBlockCommentLength = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 4:
                this.ButtonClearComment = ((System.Windows.Controls.Button)(target));
                return;
            case 5:
                this.ButtonSave = ((System.Windows.Controls.Button)(target));
                return;
            case 6:
                this.ButtonCancel = ((System.Windows.Controls.Button)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
