/*
 * Wraps the generated conferences REST client for listing, reading, creating, editing, deleting
 * and starting managed conferences. Each method hands its API call to the base class's
 * ExecuteApiRequestAsync and reaches the client through Api; the login and event services go to
 * the base. Listing pages through the server and merges the pages into one list. A 403 on a detail
 * read falls back to summary-only data instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using CYTEREN.Domain.Models.Conferences;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;

namespace CYTEREN.Domain.Services.Rest;

public class RestConferencesService : RestService<ConferencesApi>, IRestConferencesService
{
    public RestConferencesService(IRestLoginService restLoginService = null,
        IEventService eventService = null)
        : base(restLoginService, eventService)
    {
    }

    protected override void OnRestApiConnected()
    {
    }

    protected override void OnRestApiDisconnected()
    {
    }

    /// <summary>
    /// Fetches pages of 20, newest first. It stops on a null page, on a page shorter than 20, or
    /// after five requests (page indexes 0 to 4), so at most 100 summaries come back. Example:
    /// pages of 20, 20 and 7 give three requests and 47 items. The merged list is then re-sorted
    /// ascending by StartTime, and a missing start time compares as the type's default value.
    /// </summary>
    public async Task<List<ManagedConferenceSummary>> GetConferencesAsync(int? userId)
    {
        return await ExecuteApiRequestAsync(async () =>
        {
            List<ManagedConferenceSummary> resultList = [];
            var page = 0;
            int pageCount;
            do
            {
                var conferenceList =
                    await Api.GetManagedConferenceListAsync(userId, page++, 20, "startTime", "DESC");
                if (conferenceList == null) { break; }
                pageCount = conferenceList.Count;
                resultList.AddRange(conferenceList);
            } while (pageCount >= 20 && page < 5);

            resultList.Sort((p1, p2) =>
                (p1.StartTime ?? default).CompareTo((p2.StartTime ?? default)));
            
            return resultList;
        });
    }

    public async Task<RestManagedConference> GetConferenceDetailsAsync(ManagedConferenceSummary conferenceSummary,
        int? userId)
    {
        return await ExecuteApiRequestAsync(async () =>
        {
            try
            {
                var conferenceId = conferenceSummary.ConferenceId;
                var managedConference =
                    await Api.GetManagedConferenceAsync(userId, conferenceId);
                return new RestManagedConference(conferenceSummary, managedConference, userId);
            }
            catch (ApiException e)
            {
                // A 403 does not fail the call: the result is built from the summary alone,
                // without server details. Any other API error is rethrown.
                if (e.ErrorCode == 403)
                    return new RestManagedConference(conferenceSummary, userId);
                throw;
            }
        });
    }

    public async Task CreateConferenceAsync(ManagedConference managedConference, int? userId)
    {
        await ExecuteApiRequestAsync(() => Api?.PostManagedConferenceAsync(userId, managedConference));
    }

    public async Task EditConferenceAsync(ManagedConference managedConference, int? userId)
    {
        await ExecuteApiRequestAsync(
            () => Api?.PutManagedConferenceAsync(userId, managedConference.ConferenceId, managedConference));
    }

    public async Task<ConferenceConfiguration> GetConferenceDefaultsAsync()
    {
        return await ExecuteApiRequestAsync(async () => await Api.GetConferenceConfigurationAsync());
    }

    public async Task DeleteConferenceAsync(int? userId, int? conferenceId)
    {
        await ExecuteApiRequestAsync(() => Api?.DeleteManagedConferenceAsync(userId, conferenceId));
    }

    public async Task StartConferenceAsync(int? userId, int? conferenceId)
    {
        // null: Individual PIN start
        await ExecuteApiRequestAsync(() => Api?.StartManagedConferenceAsync(userId, conferenceId, null));
    }
}
