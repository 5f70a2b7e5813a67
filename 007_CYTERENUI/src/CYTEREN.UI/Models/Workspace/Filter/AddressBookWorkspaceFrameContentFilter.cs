using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using CYTEREN.Domain.Services.Contact.Models;
using CYTEREN.UI.ViewModels.Widgets.AddressBook;

namespace CYTEREN.UI.Models.Workspace.Filter
{
    /// <summary>
    /// A class that holds filter information for a Address Book.
    ///
    /// It provides the ability to restore the state of the Address Book. Sets the following properties:
    /// - ContactFolder: The folder to display the contacts from.
    /// - SortBy: The property to sort the contacts by.
    /// </summary>
    [Serializable]
    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    [WorkspaceFrameContentFilter(typeof(AddressBookFilterViewModel))]
    public class AddressBookWorkspaceFrameContentFilter : WorkspaceFrameContentFilter
    {
        /// <summary>
        /// XmlSerializer runs this constructor first, so saved XML without IsExpanded restores the
        /// filter expanded.
        /// </summary>
        public AddressBookWorkspaceFrameContentFilter()
        {
            IsExpanded = true;
            // SortBy is excluded from XML, so every deserialized filter comes back with this
            // last-name sort rather than the user's choice.
            SortBy = new SortBy(SortByProperty.LastName, true);
        }

        /// <summary>
        /// The CYTEREN Domain Service Hub Contact Folder to filter content for.
        /// </summary>
        public OneHubContactFolder ContactFolder { get; set; }

        /// <summary>
        /// The SortBy to apply to the current Contact Folder.
        /// </summary>
        [XmlIgnore]
        public SortBy SortBy { get; set; }
    }
}
