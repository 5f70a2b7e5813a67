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
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Various.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;
using Splat;

namespace CYTEREN.Domain.Services.Various;

public class FaxQueueService : AsyncQueue<Action>, IFaxQueueService
{
    private readonly Logger _logger;
    private readonly IUciConnectionService _uciConnectionService;
    private readonly IPhoneNumberConverterService _phoneNumberConverterService;
    private readonly ISourceList<QueuedFax> _faxQueue;
    private readonly ISubject<QueuedFax> _nextQueuedFaxToSendChanged;
    private readonly Object _writeFaxResultLock;

    private IDisposable _uciFaxState;
    private QueuedFax _nextFaxToSend;

    public FaxQueueService(IUciConnectionService uciConnectionService = null, IUciFaxService uciFaxService = null, IPhoneNumberConverterService phoneNumberConverterService = null)
    {
        _logger = NLogConfigurator.GetLogger4CurrentClass();
        _uciConnectionService = uciConnectionService ?? Locator.Current.GetService<IUciConnectionService>();
        _phoneNumberConverterService = phoneNumberConverterService ?? Locator.Current.GetService<IPhoneNumberConverterService>();
        _faxQueue = new SourceList<QueuedFax>();
        _nextQueuedFaxToSendChanged = new ReplaySubject<QueuedFax>(1);
        _writeFaxResultLock = new Object();

        uciFaxService ??= Locator.Current.GetService<IUciFaxService>();
        uciFaxService?.SendingFaxChanged.Subscribe(uciFax =>
        {
            _uciFaxState?.Dispose();
            
            if (uciFax == null)
            {
                return;
            }

            QueuedFax queuedFax = null;
            try
            {
                queuedFax = _faxQueue.Items.SingleOrDefault(x => x.UciFaxId.Equals(uciFax.Id));
            }
            catch (Exception exp)
            {
                _logger.Error(exp);
            }
            
            _uciFaxState = uciFax.StateChanged.Subscribe(uciFaxState =>
            {
                if (queuedFax == null)
                {
                    return;
                }
                
                queuedFax.UciFaxState = uciFax.State;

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
            });
        });
        
        BeginQueueing();

        LoadFaxQueue();
    }

    #region AsyncQueue

    protected override Task HandleQueuedObjectAsync(Action queuedObject)
    {
        queuedObject();
        return Task.CompletedTask;
    }

    #endregion

    public IObservable<IChangeSet<QueuedFax>> Connect()
    {
        return _faxQueue.Connect();
    }

    public IObservable<QueuedFax> NextQueuedFaxToSendChanged =>
        _nextQueuedFaxToSendChanged.AsObservable();

    public void Enqueue(string faxNumber, List<string> pdfFiles, bool deletePdfAfterSent)
    {
        Enqueue(() =>
        {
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
            if (!_uciConnectionService.IsPermissionGranted("fax"))
            {
                return;
            }
            
            if (string.IsNullOrEmpty(serialFaxInputFile))
            {
                return;
            }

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

    public void DeleteQueuedFax(string queuedFaxId)
    {
        QueuedFax queuedFax = _faxQueue.Items.SingleOrDefault(queuedFax => queuedFax.Id.Equals(queuedFaxId));
        
        try {
            _faxQueue.Remove(queuedFax);
        } catch (Exception exp)
        {
            _logger.Error(exp);
        }
        
        if (_nextFaxToSend != null && _nextFaxToSend.Equals(queuedFax))
        {
            _nextFaxToSend = null;
        }
        
        SaveFaxQueue();
        
        TrySendNextQueuedFax();
    }

    private void HandleRetryQueuedFax(QueuedFax queuedFax, UciFax uciFax)
    {
        if (queuedFax.RetryCount >= 3)
        {
            HandleFinishQueuedFax(queuedFax, uciFax);
            return;
        }

        int indexOfQueuedFax = _faxQueue.Items.IndexOf(queuedFax);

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
        TryDeleteTemporaryFile(queuedFax.FilePath, queuedFax.UciFaxState, queuedFax.DeleteTemporaryFile);

        TryWriteFaxResult(queuedFax, uciFax);
        
        _faxQueue.Remove(queuedFax);

        _nextFaxToSend = null;
        
        SaveFaxQueue();
            
        TrySendNextQueuedFax();
    }
    
    private void TrySendNextQueuedFax()
    {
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
            _nextFaxToSend = _faxQueue.Items.FirstOrDefault();
            _nextQueuedFaxToSendChanged.OnNext(_nextFaxToSend);
        }
    }

    private void TryWriteFaxResult(QueuedFax queuedFax, UciFax uciFax)
    {
        if (string.IsNullOrEmpty(queuedFax.ResultOutputPath))
        {
            return;
        }

        try
        {
            string resultLine = $"\"{queuedFax.OriginalFaxNumber}\";\"{queuedFax.FaxNumber}\";\"{queuedFax.FilePath}\";\"{uciFax.State}\";\"{queuedFax.RetryCount}\";\"{uciFax.SentPages}/{uciFax.TotalPages}\";\"{uciFax.Timestamp}\"{Environment.NewLine}";
                    
            lock (_writeFaxResultLock)
            {
                using StreamWriter streamWriter = new StreamWriter(queuedFax.ResultOutputPath, true);
                streamWriter.Write(resultLine);
                streamWriter.Flush();
            }
        }
        catch (Exception exp)
        {
            _logger.Error(exp, "Write CSV report to " + queuedFax.ResultOutputPath);
        }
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
        
        _faxQueue.AddRange(queuedFaxList);

        TrySendNextQueuedFax();
    }
}
