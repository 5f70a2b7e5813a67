/*
 * Keeps an ordered, saved queue of outgoing faxes and sends them one at a time through the PBX fax
 * service. Each Enqueue overload, each send reply and each PBX state change is wrapped as an
 * Action and run one after another by the AsyncQueue base. That keeps the list, _nextFaxToSend and
 * _sendAttempt consistent. A fax goes from an Enqueue overload into _faxQueue and is picked by
 * TrySendNextQueuedFax. SendNextQueuedFax hands it to SendFaxAsync, and PBX state changes then
 * either move it to the end for a retry or finish it, which reports it and usually removes it.
 * After each change the whole list is written to faxqueue.xml, which the constructor reloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;
using Splat;

namespace CYTEREN.Domain.Services.Fax;

public class FaxQueueService : AsyncQueue<Action>, IFaxQueueService
{
    private readonly Logger _logger;
    private IUciConnectionService _uciConnectionService;
    private IUciFaxService _uciFaxService;
    private IPhoneNumberConverterService _phoneNumberConverterService;
    /// <summary>
    /// Holds faxes in send order; the first entry whose OutgoingFaxState is Sending is the next one
    /// sent, so position matters for retries and manual sends.
    /// </summary>
    private readonly ISourceList<QueuedFax> _faxQueue;
    /// <summary>
    /// Replays its last value to late subscribers; null means no fax is picked.
    /// </summary>
    private readonly ISubject<QueuedFax> _nextQueuedFaxToSendChanged;

    private IDisposable _uciFaxState;
    private IDisposable _uciFaxStateSubscription;
    /// <summary>
    /// The fax handed to the PBX and not yet finished; while it is set, TrySendNextQueuedFax starts
    /// nothing else.
    /// </summary>
    private QueuedFax _nextFaxToSend;
    /// <summary>
    /// Numbers each send call so that a late SendFaxAsync reply from an earlier call can be
    /// recognised and ignored.
    /// </summary>
    private int _sendAttempt;

    public FaxQueueService(IUciConnectionService uciConnectionService = null, IUciFaxService uciFaxService = null, IPhoneNumberConverterService phoneNumberConverterService = null)
    {
        _logger = NLogConfigurator.GetLogger4CurrentClass();
        _uciConnectionService = uciConnectionService;
        _uciFaxService = uciFaxService;
        _phoneNumberConverterService = phoneNumberConverterService;
        _faxQueue = new SourceList<QueuedFax>();
        _nextQueuedFaxToSendChanged = new ReplaySubject<QueuedFax>(1);

        // Queueing starts before LoadFaxQueue, which enqueues the first send for the reloaded
        // list.
        BeginQueueing();

        LoadFaxQueue();
    }

    /// <summary>
    /// The older services, taken when first needed: the program's start creates this service before it registers them.
    /// </summary>
    private void EnsureUciServices()
    {
        _uciConnectionService ??= Locator.Current.GetService<IUciConnectionService>();
        _phoneNumberConverterService ??= Locator.Current.GetService<IPhoneNumberConverterService>();
        // The PBX subscription is made once; later calls only fill in services still missing.
        if (_uciFaxStateSubscription != null)
        {
            return;
        }

        _uciFaxService = _uciFaxService.EnsureService();
        _uciFaxStateSubscription = _uciFaxService.SendingFaxChanged.Subscribe(uciFax =>
        {
            // Only the fax the PBX is sending now is watched: the state subscription of the
            // previous one is dropped first.
            _uciFaxState?.Dispose();
            
            if (uciFax == null)
            {
                return;
            }

            // Each state change is queued rather than handled here, so it runs in order with sends
            // and list edits.
            _uciFaxState = uciFax.StateChanged.Subscribe(uciFaxState => Enqueue(() =>
            {
                // The PBX may report the fax before it answered the send request with the fax's id: then it is the one being sent.
                QueuedFax queuedFax = _faxQueue.Items.FirstOrDefault(x => x.UciFaxId == uciFax.Id)
                                      ?? (string.IsNullOrEmpty(_nextFaxToSend?.UciFaxId) ? _nextFaxToSend : null);
                if (queuedFax == null)
                {
                    return;
                }
                
                // Storing the id ties later events to this queued fax, and SendNextQueuedFax then
                // won't overwrite it with the id from the send reply.
                queuedFax.UciFaxId = uciFax.Id;
                queuedFax.UciFaxState = uciFax.State;

                // No answer, busy and failed count as a retry; sent, no fax device and no file end
                // the fax; proceeding and sending wait for a later state.
                switch (uciFaxState)
                {
                    case UciFaxState.FaxNoAnswer:
                    case UciFaxState.FaxBusy:
                    case UciFaxState.FaxFailed:
                        HandleRetryQueuedFax(queuedFax, uciFax);
                        break;
                    case UciFaxState.FaxSent:
                    case UciFaxState.FaxNoFaxDevice:
                    case UciFaxState.FaxNoFile:
                        HandleFinishQueuedFax(queuedFax, uciFax);
                        break;
                    case UciFaxState.FaxProceeding:
                    case UciFaxState.FaxSending:
                    default:
                        break;
                }
            }));
        });
    }

    #region AsyncQueue

    protected override Task HandleQueuedObjectAsync(Action queuedObject)
    {
        // Runs each Action synchronously, so one finishes before the next starts.
        queuedObject();
        return Task.CompletedTask;
    }

    #endregion

    public IObservable<IChangeSet<QueuedFax, string>> Connect()
    {
        // Keys changes by the fax's Id, the value DeleteQueuedFaxAsync and
        // SendQueuedFaxManuallyAsync take.
        return _faxQueue.Connect().AddKey(queuedFax => queuedFax.Id);
    }

    public IObservable<QueuedFax> NextQueuedFaxToSendChanged =>
        _nextQueuedFaxToSendChanged.AsObservable();

    public void Enqueue(string faxNumber, List<string> pdfFiles, bool deletePdfAfterSent)
    {
        Enqueue(() =>
        {
            EnsureUciServices();
            // Without the fax permission the request is dropped silently, as in every Enqueue
            // overload.
            if (!_uciConnectionService.IsPermissionGranted("fax"))
            {
                return;
            }
            
            if (pdfFiles == null || !pdfFiles.Any())
            {
                return;
            }

            if (!pdfFiles.FilesExists())
            {
                return;
            }

            try {
                // Inserting at Count appends: one queued fax per PDF, all to the same number.
                _faxQueue.InsertRange(pdfFiles.Select(pdfFile => 
                {
                    return new QueuedFax
                    {
                        FaxNumber = faxNumber, FilePath = pdfFile, DeleteTemporaryFile = deletePdfAfterSent
                    };
                }), _faxQueue.Count);
            } catch (Exception exp)
            {
                _logger.Error(exp);
            }
              
            SaveFaxQueue();
            
            TrySendNextQueuedFax();
        });
    }

    public void Enqueue(string textFile, string pdfFile, bool deletePdfAfterSent)
    {
        Enqueue(() =>
        {
            EnsureUciServices();
            if (!_uciConnectionService.IsPermissionGranted("fax"))
            {
                return;
            }
            
            if (string.IsNullOrEmpty(pdfFile))
            {
                return;
            }

            if (!File.Exists(pdfFile))
            {
                return;
            }

            // The number comes from the companion text file; the PDF is what gets sent.
            string faxNumber = FaxQueueUtils.ExtractFaxNumber(textFile, _phoneNumberConverterService);
            
            try
            {
                _faxQueue.Insert(_faxQueue.Count, new QueuedFax { FaxNumber = faxNumber, FilePath = pdfFile, DeleteTemporaryFile = deletePdfAfterSent });
            } catch (Exception exp)
            {
                _logger.Error(exp);
            }
            
            SaveFaxQueue();
            
            TrySendNextQueuedFax();
        });
    }

    public void Enqueue(string serialFaxInputFile, string serialFaxOutputFile, bool deletePdfAfterSent, int countOfConcurrentSerialFaxes)
    {
        Enqueue(() =>
        {
            EnsureUciServices();
            if (!_uciConnectionService.IsPermissionGranted("fax"))
            {
                return;
            }
            
            if (string.IsNullOrEmpty(serialFaxInputFile))
            {
                return;
            }

            // One input file yields a list of faxes; a null list queues nothing.
            List<QueuedFax> queuedFaxes = FaxQueueUtils.ReadInputFile(serialFaxInputFile, serialFaxOutputFile, deletePdfAfterSent, _phoneNumberConverterService);
            if (queuedFaxes == null)
            {
                return;
            }

            try
            {
                _faxQueue.InsertRange(queuedFaxes, _faxQueue.Count);
            } catch (Exception exp)
            {
                _logger.Error(exp);
            }
            
            SaveFaxQueue();
            
            TrySendNextQueuedFax();
        });
    }

    public void Enqueue(QueuedFax queuedFax)
    {
        Enqueue(() =>
        {
            EnsureUciServices();
            if (!_uciConnectionService.IsPermissionGranted("fax"))
            {
                return;
            }

            // A missing file doesn't reject the fax. It is listed as FileNotFound, which is not
            // Sending, so it is only sent if sent by hand.
            if (!File.Exists(queuedFax.FilePath))
            {
                queuedFax.OutgoingFaxState = OneHubOutgoingFaxState.FileNotFound;
            }

            _faxQueue.Add(queuedFax);

            SaveFaxQueue();

            TrySendNextQueuedFax();
        });
    }

    public Task DeleteQueuedFaxAsync(string queuedFaxId)
    {
        return RunQueuedAsync(() => DeleteQueuedFax(queuedFaxId));
    }

    /// <summary>
    /// Puts a queued fax first, to be sent again from the start, and sends it now, unless another fax is being sent.
    /// </summary>
    public Task SendQueuedFaxManuallyAsync(string queuedFaxId)
    {
        return RunQueuedAsync(() =>
        {
            // The index is found on a snapshot of the items; an unknown id does nothing but still
            // completes the task.
            int indexOfQueuedFax = _faxQueue.Items.ToList().FindIndex(queuedFax => queuedFax.Id == queuedFaxId);
            if (indexOfQueuedFax < 0)
            {
                return;
            }

            QueuedFax queuedFax = _faxQueue.Items.ElementAt(indexOfQueuedFax);
            queuedFax.OutgoingFaxState = OneHubOutgoingFaxState.Sending;
            queuedFax.RetryCount = 0;
            // At index 0 it is the first Sending fax, so TrySendNextQueuedFax picks it once
            // _nextFaxToSend is clear.
            _faxQueue.Move(indexOfQueuedFax, 0);

            SaveFaxQueue();

            TrySendNextQueuedFax();
        });
    }

    private Task RunQueuedAsync(Action action)
    {
        // Continuations run asynchronously, so an awaiting caller doesn't resume inside the
        // queue's handler.
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Enqueue(() =>
        {
            action();
            done.SetResult();
        });
        return done.Task;
    }

    public void DeleteQueuedFax(string queuedFaxId)
    {
        // Not queued itself; DeleteQueuedFaxAsync runs it on the queue.
        QueuedFax queuedFax = _faxQueue.Items.SingleOrDefault(queuedFax => queuedFax.Id.Equals(queuedFaxId));
        
        try {
            _faxQueue.Remove(queuedFax);
        } catch (Exception exp)
        {
            _logger.Error(exp);
        }
        
        // Clearing the pointer when the fax in progress is removed lets TrySendNextQueuedFax move
        // on to another one.
        if (_nextFaxToSend != null && _nextFaxToSend.Equals(queuedFax))
        {
            _nextFaxToSend = null;
        }
        
        SaveFaxQueue();
        
        TrySendNextQueuedFax();
    }

    private void HandleRetryQueuedFax(QueuedFax queuedFax, UciFax uciFax)
    {
        // Example: over three failures RetryCount goes 0→1→2→3, and each time the fax moves to the
        // end. The fourth failure sees 3 and ends it as NotTransmittedMaxRetriesExceeded, so there
        // are four attempts in all.
        if (queuedFax.RetryCount >= 3)
        {
            queuedFax.OutgoingFaxState = OneHubOutgoingFaxState.NotTransmittedMaxRetriesExceeded;
            HandleFinishQueuedFax(queuedFax, uciFax);
            return;
        }

        int indexOfQueuedFax = _faxQueue.Items.IndexOf(queuedFax);

        // The state stays Sending, so the moved fax is picked again after any Sending faxes ahead
        // of it, or at once if it is alone.
        _nextFaxToSend = null;

        if (indexOfQueuedFax >= 0)
        {
            queuedFax.RetryCount++;

            try {
                _faxQueue.Move(indexOfQueuedFax, _faxQueue.Items.Count() - 1);
            } catch (Exception exp)
            {
                _logger.Error(exp);
            }
        }
        
        SaveFaxQueue();
            
        TrySendNextQueuedFax();
    }
    
    private void HandleFinishQueuedFax(QueuedFax queuedFax, UciFax uciFax)
    {
        // Sent maps to SentSuccessful and no file to FileNotFound; a fax out of retries keeps that
        // state, and any other ending counts as Aborted.
        queuedFax.OutgoingFaxState = queuedFax.UciFaxState switch
        {
            UciFaxState.FaxSent => OneHubOutgoingFaxState.SentSuccessful,
            UciFaxState.FaxNoFile => OneHubOutgoingFaxState.FileNotFound,
            _ when queuedFax.OutgoingFaxState == OneHubOutgoingFaxState.NotTransmittedMaxRetriesExceeded => queuedFax.OutgoingFaxState,
            _ => OneHubOutgoingFaxState.Aborted
        };

        // The file is deleted only when the fax was sent and its flag asks for it.
        TryDeleteTemporaryFile(queuedFax.FilePath, queuedFax.UciFaxState, queuedFax.DeleteTemporaryFile);

        // With no IFaxReporterService registered, the report is skipped.
        Locator.Current.GetService<IFaxReporterService>()?.Report(queuedFax, uciFax);
        
        // a fax out of retries stays listed, to be sent by hand
        if (queuedFax.OutgoingFaxState != OneHubOutgoingFaxState.NotTransmittedMaxRetriesExceeded)
        {
            _faxQueue.Remove(queuedFax);
        }

        _nextFaxToSend = null;
        
        SaveFaxQueue();
            
        TrySendNextQueuedFax();
    }
    
    private void TrySendNextQueuedFax()
    {
        // While a send is open, nothing else starts.
        if (_nextFaxToSend != null)
        {
            return;
        }

        if (!_faxQueue.Items.Any())
        {
            _nextQueuedFaxToSendChanged.OnNext(null);
        }
        else
        {
            // Gives null when no fax is in the Sending state; that null is published, and
            // SendNextQueuedFax then returns.
            _nextFaxToSend = _faxQueue.Items.FirstOrDefault(queuedFax => queuedFax.OutgoingFaxState == OneHubOutgoingFaxState.Sending);
            _nextQueuedFaxToSendChanged.OnNext(_nextFaxToSend);
            SendNextQueuedFax();
        }
    }

    private void SendNextQueuedFax()
    {
        QueuedFax queuedFax = _nextFaxToSend;
        if (queuedFax == null)
        {
            return;
        }

        EnsureUciServices();
        // The number is captured per call: if another send starts before this one answers, the
        // older answer is ignored.
        int sendAttempt = ++_sendAttempt;
        // Clearing the id lets PBX events that arrive before the reply match this fax through the
        // fallback in EnsureUciServices.
        queuedFax.UciFaxId = null;
        // The reply is queued like other work, so it runs in order with state events.
        _uciFaxService.SendFaxAsync(queuedFax.FaxNumber, queuedFax.FilePath).ContinueWith(sendFax => Enqueue(() =>
        {
            if (sendAttempt != _sendAttempt)
            {
                return;
            }

            if (sendFax.IsCompletedSuccessfully && !string.IsNullOrEmpty(sendFax.Result))
            {
                // If a state event already set the id or the fax was deleted meanwhile, the reply
                // changes nothing.
                if (_faxQueue.Items.Contains(queuedFax) && string.IsNullOrEmpty(queuedFax.UciFaxId))
                {
                    queuedFax.UciFaxId = sendFax.Result;
                    SaveFaxQueue();
                }

                return;
            }

            // A faulted send or an empty id marks the fax Aborted. It stays listed but is not
            // Sending, so the queue moves on to the next fax.
            _logger.Error(sendFax.Exception, "Send fax to " + queuedFax.FaxNumber);
            queuedFax.OutgoingFaxState = OneHubOutgoingFaxState.Aborted;
            _nextFaxToSend = null;
            SaveFaxQueue();
            TrySendNextQueuedFax();
        }));
    }

    private void TryDeleteTemporaryFile(string filePath, UciFaxState uciFaxState, bool deleteTemporaryFile)
    {
        if (!deleteTemporaryFile)
        {
            return;
        }

        if (uciFaxState != UciFaxState.FaxSent)
        {
            return;
        }
        
        if (!File.Exists(filePath))
        {
            return;
        }

        try
        {
            File.Delete(filePath);
        }
        catch (Exception exp)
        {
            _logger.Warn("Could not delete temporary fax file " + filePath + ", " + exp.Message);
        }
    }

    private void SaveFaxQueue()
    {
        string faxQueueFile = CommonUtils.GetCombinedSettingsPath("faxqueue.xml");
        // The whole list is rewritten on each change, so a restart reloads the same list.
        XmlUtils.SaveXmlFile(faxQueueFile, _faxQueue.Items.ToList());
    }
    
    private void LoadFaxQueue()
    {
        string faxQueueFile = CommonUtils.GetCombinedSettingsPath("faxqueue.xml");
        List<QueuedFax> queuedFaxList = XmlUtils.LoadXmlFile<List<QueuedFax>>(faxQueueFile);
        if (queuedFaxList == null)
        {
            return;
        }
        
        // Added directly, outside the queue, because this runs in the constructor; the send itself
        // waits for the queue and the fax permission.
        _faxQueue.AddRange(queuedFaxList);

        Enqueue(() =>
        {
            EnsureUciServices();
            if (!_uciConnectionService.IsPermissionGranted("fax"))
            {
                return;
            }

            TrySendNextQueuedFax();
        });
    }
}
