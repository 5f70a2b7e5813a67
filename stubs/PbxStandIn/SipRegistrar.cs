// Stand-in for the PBX: its SIP side, the registrar the soft phones register at and through which it calls them.
// The line protocol of the pjsua2 stand-in (stubs/pjsua2/SipLink.cs) over TCP instead of SIP, no media: a phone
// REGISTERs with the SIP user and password that registerSipPhone handed out; the PBX sends INVITE and BYE for the
// calls of the phone's user (PbxState.Phones.cs), the phone sends ANSWER and BYE back.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PbxStandIn
{
    internal sealed class SipRegistrar : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly PbxState _state;

        public SipRegistrar(string host, PbxState state)
        {
            _state = state;
            _listener = new TcpListener(IPAddress.Parse(host), 0);
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "PBX stand-in SIP" }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Dispose() => _listener.Stop();

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "PBX stand-in SIP phone" }.Start();
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private void Serve(TcpClient client)
        {
            var phone = new SoftPhone(client);
            try
            {
                using var reader = new StreamReader(client.GetStream());
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    var fields = line.Split('\t');
                    lock (_state)
                    {
                        Handle(phone, fields);
                    }
                }
            }
            catch (Exception)
            {
                // the phone went away
            }
            finally
            {
                lock (_state)
                {
                    _state.Users.Where(u => u.SoftPhone == phone).ToList().ForEach(u => u.SoftPhone = null);
                }

                client.Dispose();
            }
        }

        private void Handle(SoftPhone phone, string[] fields)
        {
            switch (fields[0])
            {
                case "REGISTER":
                    var user = _state.Users.FirstOrDefault(u => u.SipUserId == fields.ElementAtOrDefault(1) && u.Data.Password == fields.ElementAtOrDefault(2));
                    if (user != null)
                    {
                        user.SoftPhone = phone;
                    }

                    phone.Send(user != null ? "200" : "403", user != null ? "OK" : "Forbidden");
                    break;
                case "UNREGISTER":
                    _state.Users.Where(u => u.SoftPhone == phone).ToList().ForEach(u => u.SoftPhone = null);
                    phone.Send("200", "OK");
                    break;
                case "ANSWER":
                    _state.PhoneAnswered(fields[1]);
                    break;
                case "BYE":
                    _state.PhoneHungUp(fields[1]);
                    break;
            }
        }
    }

    /// <summary>A registered soft phone: the PBX's end of its link.</summary>
    public sealed class SoftPhone
    {
        private readonly StreamWriter _writer;

        internal SoftPhone(TcpClient client) => _writer = new StreamWriter(client.GetStream()) { AutoFlush = true };

        internal void Send(params string[] fields)
        {
            try
            {
                _writer.WriteLine(string.Join('\t', fields));
            }
            catch (Exception)
            {
                // the phone went away: its reader unregisters it
            }
        }
    }
}
