// Stand-in for the PBX: one TCP listener on loopback that speaks the XMPP-style stanza stream of the UCI client
// replacement, and the REST API on the web port (RestEndpoint).
// Tests start it in-process: using var pbx = PbxServer.Start("127.0.0.1", 0, data, webPort); pbx.Port.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PbxStandIn
{
    public sealed class PbxServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly RestEndpoint _rest;
        private readonly SipRegistrar _sip;

        private PbxServer(string host, int port, PbxData data, int webPort)
        {
            _listener = new TcpListener(IPAddress.Parse(host), port);
            _listener.Start();
            State = new PbxState(data, host, webPort != 0 ? webPort : RestEndpoint.FreePort(host));
            _rest = new RestEndpoint(State, host, State.WebPort);
            _sip = new SipRegistrar(host, State);
            State.SipPort = _sip.Port;
            new Thread(Accept) { IsBackground = true, Name = "PBX stand-in" }.Start();
        }

        /// <summary>Everything the stand-in keeps in memory.</summary>
        public PbxState State { get; }

        /// <summary>The port it listens on (the free one it got when started with port 0).</summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <param name="host">the address to listen on, as in the connection setting NetworkHost</param>
        /// <param name="port">the connection setting UciPort; 0 takes a free port</param>
        /// <param name="data">users, groups, queues and modules (PbxData.Load("users.json") or a test's own)</param>
        /// <param name="webPort">the HTTP port of the REST API, which getWebServerConfiguration names; 0 takes a free one (State.WebPort)</param>
        public static PbxServer Start(string host, int port, PbxData data, int webPort) => new(host, port, data, webPort);

        public void Dispose()
        {
            _listener.Stop();
            _rest.Dispose();
            _sip.Dispose();
            State.CloseSessions();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var session = new PbxSession(_listener.AcceptTcpClient(), State);
                    new Thread(session.Run) { IsBackground = true, Name = "PBX session" }.Start();
                }
            }
            catch (SocketException)
            {
                // stopped
            }
            catch (ObjectDisposedException)
            {
                // stopped
            }
            catch (InvalidOperationException)
            {
                // stopped before the thread first accepted
            }
        }
    }
}
