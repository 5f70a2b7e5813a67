/*
 * Code-behind for a WPF ReactiveUI user control typed to ConferenceConsultActionViewModel; it only
 * loads its XAML and sets up no bindings or subscriptions in code.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Conference;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

public partial class ConferenceConsultActionView : ReactiveUserControl<ConferenceConsultActionViewModel>
{
    public ConferenceConsultActionView()
    {
        InitializeComponent();
    }
}
