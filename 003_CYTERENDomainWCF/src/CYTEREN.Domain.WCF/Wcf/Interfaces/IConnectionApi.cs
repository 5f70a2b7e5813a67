using CoreWCF;
using CYTEREN.Domain.WCF.Model;

namespace CYTEREN.Domain.WCF.Wcf.Interfaces;

/// <summary>
/// A session is required, so the IEventCallback channel stays the same across calls of one client.
/// The three registration calls are one-way and report no errors; IsCallbackRegistered is the only
/// request-reply check of registration.
/// </summary>
[ServiceContract(Namespace = "http://cyteren/winapp", Name = "ConnectionApi", CallbackContract = typeof(IEventCallback), SessionMode = SessionMode.Required)]
public interface IConnectionApi
{
    /// <summary>
    /// Necessary step to subscribe for events
    /// </summary>
    /// <param name="filter">Filter for the events the client is interested in (values of UcxEventTypeFilter are possible)</param>
    [OperationContract(IsOneWay = true)]
    void RegisterCallback(int filter);

    /// <summary>
    /// Unsubscribe again
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void UnRegisterCallback();

    /// <summary>
    /// Client can check whether the callback is still registered. This is necessary for an automatic reconnect if UCC has been restarted
    /// </summary>
    /// <returns>True if callback is still registered, false otherwise</returns>
    [OperationContract(IsOneWay = false)]
    bool IsCallbackRegistered();

    /// <summary>
    /// Gets the current UCC server connection state according to UccServerConnectionState
    /// </summary>
    /// <returns>Return value is of type UccServerConnectionState</returns>
    [OperationContract(IsOneWay = false)]
    UccServerConnectionState ConnectionState();

    /// <summary>
    /// Used for plugin level synchronization for logging functions
    /// </summary>
    /// <returns>Log level (value from UccLogLevel enum)</returns>
    [OperationContract(IsOneWay = false)]
    int GetLogLevel();

    /// <summary>
    /// Used for plugin level synchronization for logging functions
    /// </summary>
    /// <returns>Max. number of archive files (value range 1..9)</returns>
    [OperationContract(IsOneWay = false)]
    int GetMaxCountArchiveFiles();

    /// <summary>
    /// Gets the UI Culture of UCC as string
    /// </summary>
    /// <returns>Actual UiCulture of UCC</returns>
    [OperationContract(IsOneWay = false)]
    string GetUiCulture();
}
