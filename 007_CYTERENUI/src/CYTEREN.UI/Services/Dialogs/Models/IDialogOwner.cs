/*
 * Lets an implementer expose its WPF Window through a read-only property.
 */
using System.Windows;

namespace CYTEREN.UI.Services.Dialogs.Models
{
    public interface IDialogOwner
    {
        public Window Window { get; }
    }
}
