using System.Reactive.Disposables;
using CYTEREN.UI.ViewModels.Widgets.Modules;
using ReactiveUI;

namespace CYTEREN.UI.Views.Widgets.Modules;

public partial class ModulesView
{
    public ModulesView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
        });
    }
}
