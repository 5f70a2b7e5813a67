/*
 * Dialog view that can also reposition itself relative to a given owner window.
 */
using System.Windows;

namespace CYTEREN.UI.Views.Dialogs.Base;

public interface IRepositionableDialogView : IDialogView
{
    void Reposition(Window owner);
} 
