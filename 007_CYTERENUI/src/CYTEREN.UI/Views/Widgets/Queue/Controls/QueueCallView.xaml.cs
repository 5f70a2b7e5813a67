/*
 * Shows a single waiting call: the grab button runs the view model's CommandGrabCall, and three
 * text blocks show the caller's name, number and elapsed period. Every binding is created on
 * activation and disposed on deactivation through the shared disposable. The control's DataContext
 * follows ViewModel.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.Helper.Converters.TypeConverters;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.ViewModels.Widgets.Queue.Controls;

namespace CYTEREN.UI.Views.Widgets.Queue.Controls;

public partial class QueueCallView : ReactiveUserControl<QueueCallViewModel>
{
    public QueueCallView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.BindCommand(ViewModel,
                    viewModel => viewModel!.CommandGrabCall,
                    view => view.ButtonGrabCall)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel,
                    viewModel => viewModel!.Name,
                    view => view.TextBlockCallerName.Text)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel,
                    viewModel => viewModel!.Number,
                    view => view.TextBlockCallerNumber.Text)
                .DisposeWith(disposable);
            
            // Period is passed through TimeSpanTypeConverter because the target is a string Text
            // property, not a TimeSpan.
            this.OneWayBind(ViewModel,
                    viewModel => viewModel!.Period,
                    view => view.TextBlockPeriod.Text,
                    new TimeSpanTypeConverter())
                .DisposeWith(disposable);

            // Copies every new ViewModel into DataContext, so bindings declared in the markup
            // resolve against the same view model as these code bindings.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
