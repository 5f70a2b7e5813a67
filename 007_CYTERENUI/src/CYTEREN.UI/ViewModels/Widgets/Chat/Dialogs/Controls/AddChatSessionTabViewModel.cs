/*
 * Base for the add-chat dialog's tabs; each tab supplies its own header title.
 */
using CYTEREN.UI.Models;

namespace CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs.Controls
{
    public abstract class AddChatSessionTabViewModel : DisposableReactiveObject
    {
        public abstract string Title { get; }
    }
}
