/*
 * Loads workspace templates from a default and a custom XML file, merges them, and replaces
 * localization keys in their names and descriptions. The constructor starts the load on the given
 * scheduler, or on ReactiveUI's task-pool scheduler, and assigns TemplateCollection when the load
 * finishes, so the property is null until then. Default templates come first and custom templates
 * follow them.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Xml.Serialization;
using NLog;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using System.Text.RegularExpressions;

namespace CYTEREN.UI.Services.Workspaces;

public class WorkspaceTemplateService : IWorkspaceTemplateService
{
    private const string DefaultWorkspaceTemplatesFile = "Resources/Workspaces/default_workspace_templates.xml";
    private const string CustomWorkspaceTemplatesFile = "Resources/Workspaces/custom_workspace_templates.xml";

    public WorkspaceTemplateCollection TemplateCollection { get; private set; }

    public WorkspaceTemplateService(IScheduler? scheduler = null)
    {
        Observable.FromAsync(LoadWorkspaceTemplateCollectionAsync, scheduler ?? RxApp.TaskpoolScheduler)
            .Subscribe(templateCollection => TemplateCollection = templateCollection);
    }

    private async Task<WorkspaceTemplateCollection> LoadWorkspaceTemplateCollectionAsync()
    {
        return await Task.Run(() =>
        {
            var defaultCollection = LoadDefaultWorkspaceTemplatesFile();
            var customCollection = LoadCustomWorkspaceTemplatesFile();

            // Custom items are appended to the default collection's list, which is then localized
            // and returned.
            defaultCollection.Items.AddRange(customCollection.Items);

            ApplyLocalization(defaultCollection);

            return defaultCollection;
        });
    }

    private WorkspaceTemplateCollection LoadDefaultWorkspaceTemplatesFile()
    {
        var fileName = CommonUtils.GetBaseDirectoryWithArgument(DefaultWorkspaceTemplatesFile);

        // A null load result yields an empty collection, so that file contributes no templates.
        return XmlUtils.LoadXmlFile<WorkspaceTemplateCollection>(fileName) ?? new WorkspaceTemplateCollection();
    }

    private WorkspaceTemplateCollection LoadCustomWorkspaceTemplatesFile()
    {
        var fileName = CommonUtils.GetBaseDirectoryWithArgument(CustomWorkspaceTemplatesFile);

        return XmlUtils.LoadXmlFile<WorkspaceTemplateCollection>(fileName) ?? new WorkspaceTemplateCollection();
    }

    private void ApplyLocalization(WorkspaceTemplateCollection workspaceTemplateCollection)
    {
        foreach (var item in workspaceTemplateCollection.Items)
        {
            if (item.Name.HasLocalizationIdentifier())
            {
                var localizedDescription =
                    LocalizationResource.ResourceManager.GetString(item.Name.RemoveLocalizationPrefix(), LocalizationResource.Culture);
                // The whole name is replaced by the resource found for its key; a null or empty
                // lookup keeps the original name.
                item.Name = string.IsNullOrEmpty(localizedDescription) ? item.Name : localizedDescription;
            }

            if (item.Description.HasLocalizationIdentifier())
            {
                // Each loc.word token is replaced on its own. For example, "See loc.Intro and
                // loc.Gone" becomes "See " plus Intro's text plus " and loc.Gone" when only Intro
                // resolves.
                item.Description = Regex.Replace(item.Description, @"loc\.(\w+)",
                    match =>
                    {
                        var localizationKey = match.Groups[1].Value;
                        var localizedText =
                            LocalizationResource.ResourceManager.GetString(localizationKey, LocalizationResource.Culture);
                        // An unknown key leaves its token exactly as written.
                        return localizedText ?? match.Value;
                    });
            }
        }
    }
}
