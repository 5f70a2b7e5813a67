/*
 * Code-behind for a view that shows a view model's image and title, and switches the title's brush
 * as the mouse enters or leaves it. On each activation it binds both values and subscribes to
 * IsMouseOver, and all three are disposed when the view deactivates.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.Resources;
using CYTEREN.UI.ViewModels.Controls;

namespace CYTEREN.UI.Views.Controls;

public partial class AnchorView
{
    public AnchorView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, viewModel => viewModel.ImageUri, view => view.SvgImageIcon.Source)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, viewModel => viewModel.Title, view => view.TextBlockTitle.Text)
                .DisposeWith(disposable);
            // WhenAnyValue emits the current value when it subscribes, so the brushes are set at
            // activation instead of waiting for the first hover.
            this.WhenAnyValue(x => x.IsMouseOver).Subscribe(ChangeColoring).DisposeWith(disposable);
        });
    }

    private void ChangeColoring(bool isMouseOver)
    {
        if (isMouseOver)
        {
            TextBlockTitle.Foreground = FindResource(ResourceKeys.Base300) as System.Windows.Media.Brush;
            SvgImageIcon.OverrideColor = FindResource(ResourceKeys.Base300Color) as System.Windows.Media.Color?;
        }
        else
        {
            TextBlockTitle.Foreground = FindResource(ResourceKeys.Base100) as System.Windows.Media.Brush;
            SvgImageIcon.OverrideColor = FindResource(ResourceKeys.Base300Color) as System.Windows.Media.Color?;
        }
    }
}
