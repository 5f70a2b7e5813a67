/*
 * Picks the data template for a chat message from its text type, using the three template
 * properties set on the selector.
 */
using System.Windows;
using System.Windows.Controls;
using CYTEREN.UI.Models.Chat;
using CYTEREN.UI.ViewModels.Widgets.Chat.Controls;

namespace CYTEREN.UI.Views.Widgets.Chat.Controls;

public class ChatMessageTextTypeTemplateSelector : DataTemplateSelector {
    public DataTemplate? DefaultDataTemplate { get; set; }
    public DataTemplate? FileDataTemplate { get; set; }
    public DataTemplate? ImageDataTemplate { get; set; }
    
    public override DataTemplate? SelectTemplate(object item, DependencyObject container) {
        if (item is ChatMessageViewModel chatMessageViewModel) {
            // File and Image get their own templates, and every other value falls to
            // DefaultDataTemplate; a template property left unset yields null.
            return chatMessageViewModel.ChatMessageTextType switch {
                ChatMessageTextType.File => FileDataTemplate,
                ChatMessageTextType.Image => ImageDataTemplate,
                _ => DefaultDataTemplate,
            };
        }

        // Items that are not chat message view models are passed to the base selector.
        return base.SelectTemplate(item, container);
    }
}
