/*
 * Hosts the ConnectionApi as a CoreWCF service on the loopback interface. The constructor links
 * the ConnectionApi to an event queue. RunAsync builds an ASP.NET Core application on a free TCP
 * port and exposes all six contracts on one net.tcp address. It writes that address to the
 * registry and runs until the application stops, moving to a higher port when startup fails with
 * an IOException. Stop clears the registry entry, uninitializes the queue and asks the application
 * to shut down.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using CoreWCF;
using CoreWCF.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using CYTEREN.Domain.WCF.Model.Events;
using CYTEREN.Domain.WCF.Wcf.Interfaces;
using CYTEREN.Utils;

namespace CYTEREN.Domain.WCF.Wcf
{
    public class ServiceHost
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The same queue object is shared with ConnectionApi.EventQueue, and Stop uninitializes
        /// it.
        /// </summary>
        private readonly UccEventQueue _uccEventQueue;
        /// <summary>
        /// Holds the current application only during an attempt or while it runs. It is null after
        /// a failed start or after Stop.
        /// </summary>
        private WebApplication _webApplication;

        internal ConnectionApi ConnectionApi { get; }

        public ServiceHost(ConnectionApi connectionApi)
            : this(null, connectionApi)
        {
        }

        /// <summary>The host of the integration API with the given event queue (a new one when none is set yet).</summary>
        public ServiceHost(UccEventQueue eventQueue, ConnectionApi connectionApi)
        {
            // A supplied queue is reused, otherwise a new one is created.
            _uccEventQueue = eventQueue ?? new UccEventQueue();
            // Assigning the queue here lets the ConnectionApi's callback registration methods
            // reach it.
            connectionApi.EventQueue = _uccEventQueue;
            ConnectionApi = connectionApi;
        }

        public async Task RunAsync()
        {
            try
            {
                // Ports reported as excluded for TCP are passed to every free-port search so they
                // are skipped.
                var excludedPorts = await SolvaRia.Utils.Utils.TcpLink.GetExcludedPortsAsync("tcp");
                int tcpStartPort = 50002;
                int retryCount = 0;
                // The loop continues while fewer than ten retries have happened or the start port
                // is still below 65000. It ends after a run returns, once both limits are passed,
                // or when a non-IO exception leaves it.
                while (retryCount < 10 || tcpStartPort < 65000)
                {
                    var builder = WebApplication.CreateBuilder();
                    builder.Services.AddServiceModelServices();
                    // The existing ConnectionApi object is registered as the singleton, so CoreWCF
                    // serves this instance and does not construct its own.
                    builder.Services.AddSingleton(typeof(ConnectionApi), _ => ConnectionApi);
                    // The search runs from tcpStartPort up to 65000. If the first pass picks 50005
                    // and startup then fails, the next pass searches from 50006.
                    var tcpBindingPort = await SolvaRia.Utils.Utils.TcpLink.FindFreeTcpPortAsync(tcpStartPort, 65000, excludedPorts);
                    // Binding to IPAddress.Loopback makes the listener reachable only from the
                    // local machine.
                    builder.WebHost.UseNetTcp(IPAddress.Loopback, tcpBindingPort);
                    var endpointBaseAddress = $"net.tcp://127.0.0.1:{tcpBindingPort}/cyteren/winapp";
                    _webApplication = builder.Build();
                    _webApplication.UseServiceModel(bld =>
                    {
                        // Transport security with Windows client credentials authenticates callers
                        // by their Windows identity at the transport level.
                        var netTcpBinding = new NetTcpBinding(SecurityMode.Transport);
                        netTcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                        bld.AddService<ConnectionApi>();
                        // All six contracts share this one address and binding, so clients pick a
                        // contract on the same endpoint.
                        bld.AddServiceEndpoint<ConnectionApi, IConnectionApi>(
                            netTcpBinding,
                            endpointBaseAddress!);
                        bld.AddServiceEndpoint<ConnectionApi, ITelephonyApi>(
                            netTcpBinding,
                            endpointBaseAddress!);
                        bld.AddServiceEndpoint<ConnectionApi, ICallListApi>(
                            netTcpBinding,
                            endpointBaseAddress!);
                        bld.AddServiceEndpoint<ConnectionApi, ISearchApi>(
                            netTcpBinding,
                            endpointBaseAddress!);
                        bld.AddServiceEndpoint<ConnectionApi, IContactResolverApi>(
                            netTcpBinding,
                            endpointBaseAddress!);
                        bld.AddServiceEndpoint<ConnectionApi, ICalendarStateApi>(
                            netTcpBinding,
                            endpointBaseAddress!);
                    });
                    try
                    {
                        // The registry holds the address only while an attempt is starting or
                        // running. An IOException clears it again below.
                        RegistryUtils.WriteWcfTcpBinding(endpointBaseAddress, true);
                        // Waits until the application stops. Afterwards RunAsync returns without
                        // further attempts.
                        await _webApplication.RunAsync();
                        return;
                    }
                    catch (IOException ex)
                    {
                        RegistryUtils.WriteWcfTcpBinding(string.Empty, false);
                        // The failed application is disposed before the next attempt builds a new
                        // one. The start port then moves past the failed port, so the search does
                        // not pick it again.
                        await _webApplication.DisposeAsync();
                        _webApplication = null;
                        tcpStartPort = tcpBindingPort + 1;
                        retryCount++;
                        _logger.Error($"Retry count {retryCount} with port {tcpBindingPort}. \nError message: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception ends all attempts after logging, and RunAsync completes
                // without rethrowing.
                _logger.Error(ex);
            }
        }
        public void Stop()
        {
            // Stop clears the registry first, then uninitializes the queue, then signals shutdown.
            // StopApplication only requests the stop, so RunAsync may still be finishing when this
            // returns. Calling Stop with no application running is allowed.
            RegistryUtils.WriteWcfTcpBinding(string.Empty, false);
            _uccEventQueue.UnInitialize();
            _webApplication?.Lifetime.StopApplication();
            _webApplication = null;
        }
    }
}
