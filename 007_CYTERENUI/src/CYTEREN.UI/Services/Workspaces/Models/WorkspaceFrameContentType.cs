/*
 * Kinds of content a workspace frame can hold, as IWorkspaceService uses to find frames; values
 * run from AddressBook at 0 to AlwaysRedirects at 21.
 */
namespace CYTEREN.UI.Services.Workspaces.Models
{
    public enum WorkspaceFrameContentType
    {
        AddressBook,
        Chat,
        CallList,
        Conferences,
        FaxList,
        FaxQueue,
        Favorites,
        FmcPhones,
        Groups,
        Queue,
        Redirects,
        Operator,
        VoiceList,
        WebViewUrl,
        DoorCamera,
        Neon,
        Modules,
        AudioRecords,
        Transcriptions,
        SignalingPhoneNumbers,
        FunctionKeys,
        AlwaysRedirects
    }
}
