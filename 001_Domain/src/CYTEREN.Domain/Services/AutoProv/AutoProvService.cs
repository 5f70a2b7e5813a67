/*
 * Finds a provisioning server on the local network. For each active IPv4 interface that has a
 * gateway, it multicasts a SIP SUBSCRIBE over UDP, waits for a NOTIFY carrying a URL, downloads
 * the XML behind that URL and reads the server name and port from its key elements.
 * DetectServerAsync runs these steps in order: collect addresses, bind a socket, send, receive,
 * extract the URL, download, parse. The first interface that yields a server name ends the search
 * and is pushed once on AutoProvInfoChanged; if none does, nothing is pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Models.Various;

namespace CYTEREN.Domain.Services.AutoProv
{
    // Note: Not literally a singleton instance in the application because AutomaticDiscovery can be suspended.
    public class AutoProvService : IAutoProvService
    {
        private const int AutoProvSipPort = 5060;
        private const string AutoProvSipMulticastAddress = "224.0.1.75";
        /// <summary>
        /// Format slots as filled by SendMessageAsync: {0} a fixed version string, {1} the local
        /// interface IP, {2} its MAC, {3} the socket's local port, {4} the multicast address. Lines
        /// end in a bare \n, and the blank line after Content-Length: 0 ends the message.
        /// </summary>
        private const string AutoProvRequestFormat =
            "SUBSCRIBE sip:MAC%{2}@{4} SIP/2.0\n" +
            "Via: SIP/2.0/UDP {1}:{3};branch=z9hG4bK1792522677\n" +
            "From: <sip:MAC%{2}@{4}>;tag=1030057844\n" +
            "To: <sip:MAC%{2}@{4}>\n" +
            "Call-ID: 563811026\n" +
            "CSeq: 1 SUBSCRIBE\n" +
            "Contact: <sip:MAC%{2}@{1}:{3}>\n" +
            "Max-Forwards: 70\n" +
            "User-Agent: CYTEREN UCC (win) v{0}\n" +
            "Expires: 0\n" +
            "Event: ua-profile;profile-type=\"device\"\n" +
            "Accept: application/url\n" +
            "Content-Length: 0\n\n";

        /// <summary>
        /// Notify about detected server in order to verify on login
        /// </summary>
        // Note: required subject because AutoProvInfo contains value NetWorkEx (deactivates automaticDiscovery if disposed)
        private readonly ISubject<AutoProvInfo> _autoProvInfoChanged;

        /// <summary>
        /// Backed by a plain Subject, so only subscribers present when DetectServerAsync succeeds
        /// receive the result; nothing is replayed later.
        /// </summary>
        public IObservable<AutoProvInfo> AutoProvInfoChanged => _autoProvInfoChanged.AsObservable();

        /// <summary>
        /// Used as the port when the downloaded XML has no ServerPort key.
        /// </summary>
        internal const int DefaultUciPort = 5222;
        private readonly Logger _logger;

        public AutoProvService()
        {
            _logger = NLogConfigurator.GetLogger4CurrentClass();
            _autoProvInfoChanged = new Subject<AutoProvInfo>();
        }

        /// <summary>
        /// Tries the interfaces one after another and stops at the first that produces a server
        /// name. An HTTP or XML failure in DownloadContentAsync is not caught here, so it ends the
        /// search and propagates to the caller.
        /// </summary>
        public async Task DetectServerAsync()
        {
            if (!TryGetLocalIPv4Addresses(out List<AutoProvInfo> autoProvInfos))
            {
                return;
            }

            foreach (AutoProvInfo autoProvInfo in autoProvInfos)
            {
                _logger.Trace($"Try on local IP: {autoProvInfo.IpAddress}, MAC: {autoProvInfo.MacAddress}"); // wg. Vergleich mit SNOM-Trace sicherheitshalber bei Trace belassen
                // A null socket means binding failed for this address (already logged), so the
                // interface is skipped.
                Socket socket = CreateSocket(autoProvInfo);

                if (socket != null)
                {
                    await SendMessageAsync(autoProvInfo, socket);
                    string receivedMessage = await ReceiveMessageAsync(socket);
                    string receivedUrl = ExtractUrl(receivedMessage);

                    // An empty URL covers a timeout, a non-NOTIFY reply and a reply without an
                    // http(s) link; all of these move on to the next interface.
                    if (string.IsNullOrEmpty(receivedUrl))
                    {
                        socket.Close();
                        continue;
                    }

                    XmlNodeList xmlKeyNodes = await DownloadContentAsync(receivedUrl);

                    // Success fills the same AutoProvInfo that carries the local IP and MAC, so
                    // the subscriber gets both the local side and the server.
                    if (TryGetServerInfos(xmlKeyNodes, out string hostAddress, out int uciPort))
                    {
                        autoProvInfo.HostAddress = hostAddress;
                        autoProvInfo.UciPort = uciPort;
                        autoProvInfo.ReceivedAutoProvResponse = true;
                        socket.Close();
                        _autoProvInfoChanged.OnNext(autoProvInfo);
                        return;
                    }
                }
            }
        }

        private async Task<XmlNodeList> DownloadContentAsync(string receivedUrl)
        {
            // The user-agent header is set on every request made by this client.
            var client = new HttpClient
            {
                DefaultRequestHeaders = {{"user-agent", "CYTEREN (win) v8.0.0.446"}}
            };

            string receivedContent = await client.GetStringAsync(receivedUrl);

            _logger.Trace(receivedContent);
            // With a null XmlResolver no external entities or DTDs are fetched while parsing.
            var xmlDocument = new XmlDocument { XmlResolver = null };
            xmlDocument.LoadXml(receivedContent);

            // Returns every element named key anywhere in the document; TryGetServerInfos reads
            // each one's following sibling as its value.
            return xmlDocument.GetElementsByTagName("key");
        }

        private Socket CreateSocket(AutoProvInfo autoProvInfo)
        {
            try
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Port 0 lets the OS pick a free port on this interface's address;
                // SendMessageAsync reads it back for the Via and Contact headers.
                socket.Bind(new IPEndPoint(autoProvInfo.IpAddress, 0));
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 5000);
                return socket;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }

            return null;
        }

        private async Task SendMessageAsync(AutoProvInfo autoProvInfo, Socket socket)
        {
            IPAddress address = IPAddress.Parse(AutoProvSipMulticastAddress);
            // LocalEndPoint is set by the Bind in CreateSocket, which gives the chosen port.
            var localEndPoint = (IPEndPoint)socket.LocalEndPoint;

            string request = string.Format(
                AutoProvRequestFormat,
                "8.0.0.446",
                autoProvInfo.IpAddress,
                autoProvInfo.MacAddress,
                localEndPoint?.Port,
                AutoProvSipMulticastAddress);
            byte[] sendBuffer = Encoding.ASCII.GetBytes(request);
            await socket.SendToAsync(sendBuffer, SocketFlags.None, new IPEndPoint(address, AutoProvSipPort));
        }

        /// <summary>
        /// Returns the first datagram that is not a 200 OK, but only if it starts with NOTIFY;
        /// otherwise it returns an empty string. A timeout cancels the wait, the exception is
        /// caught, and the result is empty.
        /// </summary>
        private async Task<string> ReceiveMessageAsync(Socket socket)
        {
            try
            {
                byte[] receiveBuffer = new byte[1024];
                int received;
                string receivedMessage;

                do
                {
                    // Each receive gets its own 5-second token, so a run of 200 OK replies can
                    // extend the total wait by 5 s per reply.
                    using var receiveTimeout = new CancellationTokenSource(5000);
                    received = await socket.ReceiveAsync(receiveBuffer, SocketFlags.None, receiveTimeout.Token);
                    // Zero bytes decode to an empty string, which ends the loop with an empty
                    // result.
                    receivedMessage = DecodeReceivedData(receiveBuffer, received);

                    if (string.IsNullOrEmpty(receivedMessage))
                    {
                        return string.Empty;
                    }

                    _logger.Trace(receivedMessage); // wg. Vergleich mit SNOM-Trace sicherheitshalber bei Trace belassen
                } while (receivedMessage.StartsWith("SIP/2.0 200 OK"));

                return !IsReceivedMessageValid(receivedMessage) ? string.Empty : receivedMessage;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                return string.Empty;
            }
        }

        private string ExtractUrl(string receivedMessage)
        {
            int startPosition = GetUrlPosition(receivedMessage);

            if (startPosition == -1)
            {
                return string.Empty;
            }

            // Everything from the URL start to the end of the message is returned, so the link
            // must be the last content in the NOTIFY.
            string result = receivedMessage[startPosition..];
            _logger.Trace("Download " + result); // wg. Vergleich mit SNOM-Trace sicherheitshalber bei Trace belassen
            return result;
        }

        private int GetUrlPosition(string receivedMessage)
        {
            if (string.IsNullOrEmpty(receivedMessage))
            {
                return -1;
            }

            int startPosition = receivedMessage.IndexOf("https://", StringComparison.Ordinal);

            if (startPosition != -1)
            {
                return startPosition;
            }

            startPosition = receivedMessage.IndexOf("http://", StringComparison.Ordinal);

            return startPosition;
        }

        private string DecodeReceivedData(byte[] buffer, int countReceived)
        {
            return countReceived > 0 ? Encoding.ASCII.GetString(buffer, 0, countReceived) : string.Empty;
        }

        private bool IsReceivedMessageValid(string receivedMessage)
        {
            return !string.IsNullOrEmpty(receivedMessage) && receivedMessage.StartsWith("NOTIFY");
        }

        /// <summary>
        /// Treats each key element and its next sibling as a name/value pair. Later keys overwrite
        /// earlier ones, and unknown names are ignored.
        /// </summary>
        private bool TryGetServerInfos(XmlNodeList xmlKeyNodes, out string hostAddress, out int uciPort)
        {
            hostAddress = string.Empty;
            uciPort = DefaultUciPort;

            foreach (XmlNode xmlKeyNode in xmlKeyNodes)
            {
                string keyInnerText = xmlKeyNode.InnerText;

                if (xmlKeyNode.NextSibling != null)
                {
                    string innerText = xmlKeyNode.NextSibling.InnerText;

                    switch (keyInnerText)
                    {
                        case "ServerName":
                            hostAddress = innerText;
                            break;
                        case "ServerPort":
                            // On a parse failure TryParse sets uciPort to 0 rather than keeping
                            // DefaultUciPort.
                            _ = int.TryParse(innerText, out uciPort);
                            break;
                    }
                }
            }

            // A port alone is not enough; the result is true only when a ServerName value was
            // found.
            return !string.IsNullOrEmpty(hostAddress);
        }

        /// <summary>
        /// Collects at most one IPv4 address per interface. An exception is logged and leaves
        /// whatever was gathered before it, so the result can be true with a partial list.
        /// </summary>
        private bool TryGetLocalIPv4Addresses(out List<AutoProvInfo> autoProvInfos)
        {
            autoProvInfos = new List<AutoProvInfo>();

            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    _logger.Warn("No network available");
                    return false;
                }

                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                if (!networkInterfaces.Any())
                {
                    return false;
                }

                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    // Interfaces that are down, and loopback, cannot reach a provisioning server
                    // on the LAN.
                    if (networkInterface.OperationalStatus != OperationalStatus.Up ||
                        networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }

                    IPInterfaceProperties properties = networkInterface.GetIPProperties();

                    // An interface without a gateway is skipped, even if it has an IPv4 address.
                    if (properties.GatewayAddresses.FirstOrDefault() == null)
                    {
                        continue;
                    }

                    foreach (UnicastIPAddressInformation info in properties.UnicastAddresses)
                    {
                        if (info.Address.AddressFamily != AddressFamily.InterNetwork)
                        {
                            continue;
                        }

                        _logger.Trace($"Local IP: {info.Address}"); // wg. Vergleich mit SNOM-Trace sicherheitshalber bei Trace belassen
                        autoProvInfos.Add(new AutoProvInfo(info.Address, networkInterface.GetPhysicalAddress().ToString()));
                        // Only the first IPv4 unicast address of an interface is used; any further
                        // addresses on the same interface are not tried.
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }

            return autoProvInfos.Count > 0;
        }
    }
}
