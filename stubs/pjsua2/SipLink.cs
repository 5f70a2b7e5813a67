// Stand-in for the SIP signalling of the pjsua2 SIP binding: the link of one account to the registrar of the PBX
// (the PBX stand-in, stubs/PbxStandIn/SipRegistrar.cs). Instead of SIP over UDP a small line protocol over TCP, with
// tab-separated fields, and no media:
//   phone -> PBX   REGISTER <user> <password> | UNREGISTER | ANSWER <SIP call id> | BYE <SIP call id>
//   PBX -> phone   <status code> <text> (the answer to REGISTER and UNREGISTER)
//                  INVITE <SIP call id> <UCI call id> <Alert-Info> <asserted identity> | BYE <SIP call id>
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;

internal sealed class SipLink : IDisposable
{
    private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(5);

    private readonly TcpClient _client;
    private readonly StreamWriter _writer;
    private readonly BlockingCollection<string[]> _answers = new();
    private readonly Action<string[]> _onRequest;

    /// <summary>Connects to the registrar; requests of the PBX (INVITE, BYE) go to <paramref name="onRequest"/>.</summary>
    public SipLink(string host, int port, Action<string[]> onRequest)
    {
        _onRequest = onRequest;
        _client = new TcpClient(host, port);
        _writer = new StreamWriter(_client.GetStream()) { AutoFlush = true };
        new Thread(Read) { IsBackground = true, Name = "SIP link" }.Start();
    }

    /// <summary>Sends a request and waits for its status line; a broken link answers 503.</summary>
    public (int Code, string Text) Request(params string[] fields)
    {
        Send(fields);
        return _answers.TryTake(out var answer, AnswerTimeout) && int.TryParse(answer[0], out var code)
            ? (code, answer.Length > 1 ? answer[1] : string.Empty)
            : (503, "Service Unavailable");
    }

    public void Send(params string[] fields)
    {
        try
        {
            lock (_writer)
            {
                _writer.WriteLine(string.Join('\t', fields));
            }
        }
        catch (Exception)
        {
            // the link is gone: the registrar sees the same
        }
    }

    public void Dispose() => _client.Dispose();

    private void Read()
    {
        try
        {
            using var reader = new StreamReader(_client.GetStream());
            for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                var fields = line.Split('\t');
                if (char.IsDigit(fields[0][0]))
                {
                    _answers.Add(fields);
                }
                else
                {
                    _onRequest(fields);
                }
            }
        }
        catch (Exception)
        {
            // the link was closed
        }
    }
}
