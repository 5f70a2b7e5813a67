/*
 * Code-behind for the extras action control typed to ExtrasActionViewModel; it only loads its XAML
 * and sets up no bindings in code.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.Controls;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Extras;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

public partial class ExtrasActionView : ReactiveUserControl<ExtrasActionViewModel>
{
    public ExtrasActionView()
    {
        InitializeComponent();
    }
}
