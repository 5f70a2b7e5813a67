// Stands in for ReactiveUI.WPF: maps the XAML namespace "http://reactiveui.net" (used by the UI's XAML roots) to ReactiveUI.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]
