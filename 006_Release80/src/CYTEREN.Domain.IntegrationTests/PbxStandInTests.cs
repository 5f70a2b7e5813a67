using System.IO;
using System.Net;

using NUnit.Framework;

using PbxStandIn;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// Tests against the PBX stand-in: it is started for each test on a free port of the host the run settings name,
    /// with the users of its data file.
    /// </summary>
    public abstract class PbxStandInTests
    {
        protected PbxServer Pbx { get; private set; }

        protected static string PbxHost => TestContext.Parameters.Get("PbxHost", IPAddress.Loopback.ToString());

        [SetUp]
        public void StartPbx()
        {
            Pbx = PbxServer.Start(PbxHost, 0, PbxData.Load(Path.Combine(TestContext.CurrentContext.TestDirectory, "users.json")), 0);
        }

        [TearDown]
        public void StopPbx()
        {
            Pbx.Dispose();
        }
    }
}
