/*
 * Binds one entry in the peer-to-peer chat dialog: its text shows the view model's DisplayName,
 * and a left click runs CommandOpenChatSession.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs.Controls;

namespace CYTEREN.UI.Views.Widgets.Chat.Dialogs.Controls;

public partial class AddPeerToPeerChatSessionEntityFieldView : ReactiveUserControl<AddPeerToPeerChatSessionEntityFieldViewModel>
{
    public AddPeerToPeerChatSessionEntityFieldView()
    {
        InitializeComponent();
        
        this.WhenActivated(disposable =>
        {
            // The handler is subscribed on the control itself, so a click on any part of the entry
            // runs the command.
            this.Events()
                .MouseLeftButtonDown
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel, x => x.CommandOpenChatSession)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, x => x.DisplayName, x => x.TextBlockDisplayInformation.Text)
                .DisposeWith(disposable);
        });
    }
}
