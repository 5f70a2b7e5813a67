/*
 * Checks that the headset wrapper, reading from a loopback TCP socket that acts as the SDK,
 * records one headset per XML message whether messages arrive together or split across reads. The
 * test makes the SDK look installed, points XDG_DATA_HOME to a temp folder, and writes the
 * listener's port to the config file there after initialization. It then accepts the wrapper's
 * connection and sends three headset-connected events in two writes. The finally block stops the
 * wrapper and the listener and removes the file and the variable it set.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUnit.Framework;
using SolvaRia.Headsets.Headsets;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.UnitTests
{
    [TestFixture]
    public class EposHeadsetTests
    {
        /// <summary>
        /// Builds one headset-connected event as UTF-8 XML with the argument as both name and path,
        /// so a, b and c give three distinct headsets.
        /// </summary>
        private static byte[] HeadsetConnected(string path) => Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><EvtHeadsetConnected>"
            + $"<HeadsetName>{path}</HeadsetName><HeadsetType>USB</HeadsetType><HeadsetPath>{path}</HeadsetPath></EvtHeadsetConnected>");

        /// <summary>The SDK, as if installed, names its TCP port in its config file; a read can hold two of its messages or part of one.</summary>
        [Test]
        public void MessagesSentTogetherOrSplitAcrossReadsAllArrive()
        {
            if (!OperatingSystem.IsLinux())
            {
                Assert.Ignore("The SDK's config file is redirected to a test folder only on Linux (XDG_DATA_HOME).");
            }

            var dataFolder = Directory.CreateTempSubdirectory().FullName;
            var sdkProgram = Path.Combine(AssemblyUtils.ApplicationPath(), "epos", "SenncomSDK.exe");
            // Creates the folder and an empty file at the SDK program path under the application
            // folder before the wrapper is initialized.
            Directory.CreateDirectory(Path.GetDirectoryName(sdkProgram)!);
            File.WriteAllText(sdkProgram, string.Empty);
            // Set before the wrapper is created and initialized, so the config file is looked for
            // under the temp folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            // Port 0 lets the system pick a free loopback port, which is written into the config
            // file below.
            var sdk = new TcpListener(IPAddress.Loopback, 0);
            sdk.Start();
            var wrapper = new EposHeadsetWrapper("CYTEREN");
            try
            {
                wrapper.InitializeEposSdk();
                // The config is written only after initialization, so the wrapper must find the
                // port afterwards, and the accept wait allows it 15 seconds.
                File.WriteAllText(Path.Combine(dataFolder, "Sennheiser", "SDKCore", "config.dat"),
                    $"<Config><PortNumber>{((IPEndPoint)sdk.LocalEndpoint).Port}</PortNumber></Config>");
                var accept = sdk.AcceptTcpClientAsync();
                Assert.IsTrue(accept.Wait(TimeSpan.FromSeconds(15)), "the wrapper did not connect");
                using var connection = accept.Result;
                var split = HeadsetConnected("c");

                // The first write holds a and b whole plus the first 40 bytes of c; the 200 ms
                // pause before the remaining bytes makes a separate read likely, so c arrives
                // split.
                connection.GetStream().Write(HeadsetConnected("a").Concat(HeadsetConnected("b")).Concat(split.Take(40)).ToArray());
                Thread.Sleep(200);
                connection.GetStream().Write(split.Skip(40).ToArray());

                // Passes only if exactly three headsets appear within 5 seconds; the failure
                // message lists the names found.
                Assert.IsTrue(SpinWait.SpinUntil(() => wrapper.GetConnectedHeadsets().Count() == 3, TimeSpan.FromSeconds(5)),
                    $"connected: {string.Join(", ", wrapper.GetConnectedHeadsets().Select(headset => headset.ProductName))}");
            }
            finally
            {
                wrapper.TerminateSdkConnection();
                sdk.Stop();
                File.Delete(sdkProgram);
                // Setting the variable to null removes it from the process environment.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            }
        }
    }
}
