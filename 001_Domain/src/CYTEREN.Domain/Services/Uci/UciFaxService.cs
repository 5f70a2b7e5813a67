/*
 * Sends faxes through UCI and tracks the faxes still in progress. Fax state callbacks, and a
 * refresh after each connect, go through the base class queue into ReceiveFaxState. That keeps
 * _faxesToBeSent holding one UciFax per fax id: a new id is added and announced on
 * SendingFaxChanged, a known id is updated in place, and a final state removes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using CYTEREN.Domain.Models.Uci;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using DynamicData;
using CYTEREN.Utils;

namespace CYTEREN.Domain.Services.Uci
{
    using Fax = de.cyteren.integration.uci.java.v30.types.Fax;

    public class UciFaxService : UciService<UciFaxEvents, UciFaxRequests>, IUciFaxService, UciFaxEvents
    {
        private readonly List<UciFax> _faxesToBeSent = new();
        /// <summary>
        /// A ReplaySubject with buffer 1, so a late subscriber immediately receives the most
        /// recently added fax. It fires only when a fax id is first seen, not on later state
        /// updates, which change the same UciFax object.
        /// </summary>
        private readonly ISubject<UciFax> _sendingUciFaxChanged = new ReplaySubject<UciFax>(1);
        public IObservable<UciFax> SendingFaxChanged => _sendingUciFaxChanged.AsObservable();

        public UciFaxService(IUciConnectionService uciConnectionService = null, IEventService eventService = null,
            string agentName = null) :
            base(uciConnectionService, eventService, agentName)
        {
            BeginQueueing();
        }

        /// <summary>
        /// Returns the fax id from the request. It returns string.Empty when the file is missing,
        /// has zero length or the call throws, and null when there is no request channel.
        /// </summary>
        public async Task<string> SendFaxAsync(string faxNumber, string pdfFileName)
        {
            var resultFaxId = string.Empty;
            await Task.Run(() =>
                {
                    try
                    {
                        if (!File.Exists(pdfFileName))
                        {
                            Logger.Error(pdfFileName + " not found");
                            return;
                        }

                        var fileInfo = new FileInfo(pdfFileName);
                        if (fileInfo.Length == 0)
                        {
                            Logger.Error(pdfFileName + " is empty.");
                            return;
                        }

                        var javaFile = new java.io.File(pdfFileName);
                        {
                            // Tracking is recorded before sendFax, so an attempt is counted even
                            // when the request then throws.
                            TrackingUtils.TrackEvent(TrackedEvent.FaxSent);
                            Logger.Info(faxNumber + ", " + pdfFileName);
                            resultFaxId = Requests?.sendFax(faxNumber, "", null, javaFile);
                            Logger.Info("-> " + resultFaxId);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                });
            return resultFaxId;
        }

        public void receiveFaxState(Fax fax)
        {
            // Handling is deferred through Enqueue, the same path the post-connect refresh uses,
            // so changes to _faxesToBeSent are made from queued work.
            Enqueue(async () =>
            {
                await ReceiveFaxState(fax);
            });
        }

        protected override void OnConnect()
        {
            base.OnConnect();
            // After each connect, the server is asked for its active fax ids so faxes already
            // running there are added to the tracking list.
            Enqueue(GetRunningFaxes);
        }

        private async Task GetRunningFaxes()
        {
            try
            {
                Logger.Info("");
                // GetFaxIdsAsync never returns null, so the loop needs no null check. Each state
                // found goes through receiveFaxState and is therefore queued, not processed
                // inline.
                var faxIds = await GetFaxIdsAsync();
                foreach (var faxId in faxIds)
                {
                    Logger.Info(faxId ?? "");

                    var fax = Requests?.getFaxState(faxId);
                    receiveFaxState(fax);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private async Task<List<string>> GetFaxIdsAsync()
        {
            List<string> faxIds = null;
            await Task.Run(() =>
            {
                try
                {
                    var javaFaxIds = Requests?.getFaxIds();
                    faxIds = UciUtils.ConvertToStringList(javaFaxIds);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            });
            return faxIds ?? new List<string>();
        }

        private Task ReceiveFaxState(Fax fax)
        {
            var uciFax = CreateOrUpdateGetUciFax(fax);
            switch (uciFax.State)
            {
                case UciFaxState.FaxNoFile:
                case UciFaxState.FaxNoAnswer:
                case UciFaxState.FaxBusy:
                case UciFaxState.FaxNoFaxDevice:
                case UciFaxState.FaxSent:
                case UciFaxState.FaxFailed:
                    // These states end a fax, so it leaves the tracking list. If the same id
                    // reports again later, it is treated as new: added back and announced once
                    // more.
                    _faxesToBeSent.Remove(uciFax);
                    break;
            }
            return Task.CompletedTask;
        }

        private UciFax CreateOrUpdateGetUciFax(Fax fax)
        {
            // At most one UciFax per id is kept, because a new one is added only when none
            // matches; SingleOrDefault throws if two share an id.
            var uciFax = _faxesToBeSent.SingleOrDefault(uciFax => uciFax.Id.Equals(fax.getId()));
            uciFax?.Update(fax);

            if (uciFax == null)
            {
                uciFax = new UciFax(fax);
                _faxesToBeSent.Add(uciFax);
                _sendingUciFaxChanged.OnNext(uciFax);
            }

            return uciFax;
        }
    }
}
