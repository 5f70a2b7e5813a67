/*
 * Shows toasts for incoming, missed and meeting calls, chat messages, updates, permission changes,
 * transcriptions, and failed calls on a chosen phone, and removes notifications by tag.
 */
using System.Threading.Tasks;
using CYTEREN.Domain.Services.Transcription.Models;

namespace CYTEREN.UI.Services.Toasts
{
    public interface IToastService
    {
        void ShowNeonCallToast(string uuid, string name);

        /// <summary>
        /// Only the two call toasts are asynchronous and take an avatar hash; every other method
        /// here returns void.
        /// </summary>
        Task ShowCallToastAsync(string groupId, string participantId, string userId, string name, string phoneNumber, string avatarHash, bool isSoftPhoneEnabled);

        Task ShowCallMissedToastAsync(string groupId, string name, string phoneNumber, string userId, string avatarHash);

        void ShowChatMessageToast(string name, string jabberId, string message, bool showInputField = false, bool suppressPopup = false);

        void ShowUpdateAvailableToast(string title);

        void ShowPermissionChangedToast(string text);

        void ShowCallTranscriptionToast(string sessionId);

        void ShowCallTranscriptionReadyToast(OneHubTranscriptionContent content);

        void ShowCallOnChosenPhoneFailedToast(string phoneId);

        void RemoveNotifications(string tag);
    }
}
