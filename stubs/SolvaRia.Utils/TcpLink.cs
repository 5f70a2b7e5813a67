// Replaces the maker's SolvaRia.Utils library (not served): written from its callers in this repository only.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SolvaRia.Utils.Utils;

public static class TcpLink
{
    /// <summary>The ports Windows reserves for the protocol ("tcp" or "udp": netsh excludedportrange); none elsewhere.</summary>
    public static async Task<HashSet<int>> GetExcludedPortsAsync(string protocol)
    {
        var excludedPorts = new HashSet<int>();
        if (!OperatingSystem.IsWindows())
        {
            return excludedPorts;
        }

        var startInfo = new ProcessStartInfo("netsh", $"interface ipv4 show excludedportrange protocol={protocol}")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        using var process = Process.Start(startInfo);
        var output = await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        foreach (Match range in Regex.Matches(output, @"^\s*(\d+)\s+(\d+)", RegexOptions.Multiline))
        {
            for (var port = int.Parse(range.Groups[1].Value); port <= int.Parse(range.Groups[2].Value); port++)
            {
                excludedPorts.Add(port);
            }
        }

        return excludedPorts;
    }

    /// <summary>The first port from <paramref name="startPort"/> to <paramref name="endPort"/> that is not excluded and can be bound on loopback.</summary>
    public static Task<int> FindFreeTcpPortAsync(int startPort, int endPort, ICollection<int> excludedPorts = null)
    {
        return Task.Run(() =>
        {
            for (var port = startPort; port <= endPort; port++)
            {
                if (excludedPorts?.Contains(port) == true)
                {
                    continue;
                }

                var listener = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    listener.Start();
                    return port;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    listener.Stop();
                }
            }

            throw new InvalidOperationException($"No free TCP port from {startPort} to {endPort}");
        });
    }
}
