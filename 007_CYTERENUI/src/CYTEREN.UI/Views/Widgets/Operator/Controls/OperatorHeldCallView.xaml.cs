using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Operator.Controls;
using CYTEREN.UI.Helper.Converters.TypeConverters;

namespace CYTEREN.UI.Views.Widgets.Operator.Controls
{
    public partial class OperatorHeldCallView :
        ReactiveUserControl<OperatorHeldCallViewModel>
    {
    }
}
