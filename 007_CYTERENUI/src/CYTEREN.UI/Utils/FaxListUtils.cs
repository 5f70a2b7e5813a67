/*
 * Chooses the fax list icon and the matching tooltip text from the folder a fax is in and whether
 * it arrived only in part. The received, archived and incoming folders share one incoming mapping,
 * and only the outbox uses the outgoing pair. In every folder a partial fax maps to the
 * unsuccessful variant. Both methods fall back to the incoming failure result for any other
 * folder.
 */
using System.Windows.Media;
using CYTEREN.UI.Various;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Localization;

namespace CYTEREN.UI.Utils;

public static class FaxListUtils
{
    public static ImageSource GetFaxStateIconUri(OneHubFaxFolder faxFolder, bool isPartial)
    {
        switch (faxFolder)
        {
            // Received, archived and incoming faxes all use the incoming icons: a complete fax
            // gets the successful one and a partial fax the unsuccessful one.
            case (OneHubFaxFolder.FaxFolderReceived):
                if (!isPartial) return ImageManager.GetImageSource("incoming_successful_fax.svg", ImageCategory.Lists);
                return ImageManager.GetImageSource("incoming_unsuccessful_fax.svg", ImageCategory.Lists);
            
            case (OneHubFaxFolder.FaxFolderArchived):
                if (!isPartial) return ImageManager.GetImageSource("incoming_successful_fax.svg", ImageCategory.Lists);
                return ImageManager.GetImageSource("incoming_unsuccessful_fax.svg", ImageCategory.Lists);
            
            case (OneHubFaxFolder.FaxFolderIncoming):
                if (!isPartial) return ImageManager.GetImageSource("incoming_successful_fax.svg", ImageCategory.Lists);
                return ImageManager.GetImageSource("incoming_unsuccessful_fax.svg", ImageCategory.Lists);
            
            // The condition is written the other way round here, but the mapping is the same: a
            // partial outgoing fax counts as unsuccessful.
            case (OneHubFaxFolder.FaxFolderOutbox):
                if (isPartial)return ImageManager.GetImageSource("outgoing_unsuccessful_fax.svg", ImageCategory.Lists);
                return ImageManager.GetImageSource("outgoing_successful_fax.svg", ImageCategory.Lists);
        }

        // Any folder not listed above gets the incoming unsuccessful icon.
        return ImageManager.GetImageSource("incoming_unsuccessful_fax.svg", ImageCategory.Lists);
    }

    /// <summary>
    /// Mirrors GetFaxStateIconUri case for case, so each tooltip matches the icon shown for the
    /// same folder and partial flag, including the fallback.
    /// </summary>
    public static string GetFaxStateText(OneHubFaxFolder faxFolder, bool isPartial)
    {
        switch (faxFolder)
        {
            case (OneHubFaxFolder.FaxFolderReceived):
                if (!isPartial) return LocalizationResource.FaxListIncomingFaxSucceededTooltip;
                return LocalizationResource.FaxListIncomingFaxFailedTooltip;
            
            case (OneHubFaxFolder.FaxFolderArchived):
                if (!isPartial) return LocalizationResource.FaxListIncomingFaxSucceededTooltip;
                return LocalizationResource.FaxListIncomingFaxFailedTooltip;
            
            case (OneHubFaxFolder.FaxFolderIncoming):
                if (!isPartial) return LocalizationResource.FaxListIncomingFaxSucceededTooltip;
                return LocalizationResource.FaxListIncomingFaxFailedTooltip;
            
            case (OneHubFaxFolder.FaxFolderOutbox):
                if (isPartial) return LocalizationResource.FaxListOutgoingFaxFailedTooltip;
                return LocalizationResource.FaxListOutgoingFaxSucceededTooltip;
        }

        return LocalizationResource.FaxListIncomingFaxFailedTooltip;
    }
}
