/*
 * Tests the checks in UciConnectionService.ValidateConnectionSettings, how ConnectionSettings
 * treats a login ID, and UciConnectionService.ParseServerVersion. Each invalid case is one bad
 * field in otherwise usable settings, and ArgumentException is the expected failure.
 */
using System;
using NUnit.Framework;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Services.Uci;

namespace CYTEREN.Domain.UnitTests
{
    [TestFixture]
    public class ConnectionSettingsTests
    {
        [Test]
        public void TestMethodConnectionSettingsUndefined()
        {
            ConnectionSettings CS = null;

            // A null settings object must be rejected with ArgumentException, not
            // NullReferenceException.
            Assert.Throws<ArgumentException>(() => UciConnectionService.ValidateConnectionSettings(CS));
        }

        [Test]
        public void TestMethodNegativeUciPort()
        {
            var CS = new ConnectionSettings()
            {
                NetworkHost = "192.168.47.100",
                LoginId = "0001",
                UciPort = -1
            };

            // -1 and 65536 lie just outside the 0–65535 TCP port range, and both must be rejected.
            Assert.Throws<ArgumentException>(() => UciConnectionService.ValidateConnectionSettings(CS));
        }

        [Test]
        public void TestMethodUciPortOutOfRange()
        {
            var CS = new ConnectionSettings()
            {
                NetworkHost = "192.168.47.100",
                LoginId = "0001",
                UciPort = 65536
            };

            Assert.Throws<ArgumentException>(() => UciConnectionService.ValidateConnectionSettings(CS));
        }

        [Test]
        public void TestMethodNetworkHostMissing()
        {
            var CS = new ConnectionSettings()
            {
                NetworkHost = "",
                LoginId = "0001",
                UciPort = 0
            };

            // The host and login cases use port 0, so the exception here comes from the empty
            // string field.
            Assert.Throws<ArgumentException>(() => UciConnectionService.ValidateConnectionSettings(CS));
        }

        [Test]
        public void TestMethodLoginIdMissing()
        {
            var CS = new ConnectionSettings()
            {
                NetworkHost = "192.168.47.100",
                LoginId = "",
                UciPort = 0
            };

            Assert.Throws<ArgumentException>(() => UciConnectionService.ValidateConnectionSettings(CS));
        }

        [Test]
        public void TestMethodNumericalLoginId()
        {
            var CS = new ConnectionSettings()
            {
                NetworkHost = "192.168.47.100",
                LoginId = "012345",
                UciPort = 0
            };

            // The login ID is stored as text, so leading zeros survive, and a value without '@' is
            // not an Active Directory login.
            Assert.AreEqual("012345", CS.LoginId);
            Assert.IsFalse(CS.IsActiveDirectoryLogin);

        }

        [Test]
        public void TestMethodNumericalActiveDirectoryLoginId()
        {
            var CS = new ConnectionSettings()
            {
                NetworkHost = "192.168.47.100",
                LoginId = "test@test",
                UciPort = 0
            };

            // "test@test" is stored as "test" with IsActiveDirectoryLogin set: the '@' marks an AD
            // login and the part after it is dropped from LoginId.
            Assert.AreEqual("test", CS.LoginId);
            Assert.IsTrue(CS.IsActiveDirectoryLogin);

        }

        [Test]
        public void ParseValidServerVersion()
        {
            Assert.AreEqual(new Version(7, 2, 1, 42), UciConnectionService.ParseServerVersion("7.2.1.42"));
            // Only the first four dot-separated numbers are used; the trailing "20220129_014204"
            // part is ignored and still yields 7.2.1.42.
            Assert.AreEqual(new Version(7, 2, 1, 42), UciConnectionService.ParseServerVersion("7.2.1.42.20220129_014204"));
        }

        [Test]
        public void ParseInvalidValidServerVersion()
        {
            // Invalid input gives null instead of an exception: an empty string, only three parts,
            // or commas in place of dots.
            Assert.AreEqual(null, UciConnectionService.ParseServerVersion(""));
            Assert.AreEqual(null, UciConnectionService.ParseServerVersion("7.2.1"));
            Assert.AreEqual(null, UciConnectionService.ParseServerVersion("7,2,1,42"));
        }

    }
}
