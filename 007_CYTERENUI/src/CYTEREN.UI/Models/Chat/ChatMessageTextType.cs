/*
 * Marks chat message text as default, file or image content.
 */
namespace CYTEREN.UI.Models.Chat
{
    public enum ChatMessageTextType
    {
        Default,
        File,
        Image
    }
}
