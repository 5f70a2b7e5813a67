/*
 * Provides the shared lifecycle for the integration fixtures. The constructor sets up logging,
 * resolves host and password and builds one TestClient per login ID. OneTimeSetUp starts a
 * PbxServer seeded with those clients, hooks certificate validation and initializes the SIP stack,
 * and LoginTest logs every client in against that server. SetUp and TearDown reset phone state
 * around each test. OneTimeTearDown logs out and disposes the clients, then undoes the setup. The
 * base methods carry no NUnit attributes, so derived fixtures override them and add the
 * attributes.
 */
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Services.SIP;
using System.Net;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using NUnit.Framework;
using NLog;
using CYTEREN.Utils;
using SolvaRia.Utils.Utils;
using PbxStandIn;

namespace CYTEREN.Domain.IntegrationTests;

public class IntegrationTestsBase
{
    #region Members

    private const int LoginTimeoutSeconds = 180;

    /// <summary>
    /// Filled by CreateTestClients and emptied by LogoutTestClients; tests index into it, so its
    /// order follows the login IDs given.
    /// </summary>
    protected readonly List<TestClient> TestClients = new();
    protected string NetworkHost;
    protected SecureString Password;
    /// <summary>
    /// Set by LoginTest when any client fails to log in; SetUp checks it so every later test ends
    /// as Inconclusive.
    /// </summary>
    private bool _stopTests;
    /// <summary>
    /// Started in OneTimeSetUp; LoginTest reads its Port, so logins need OneTimeSetUp to have run.
    /// </summary>
    protected PbxServer Pbx;

    #endregion

    #region Construction

    protected IntegrationTestsBase(string networkHost, string[] loginIds, string password)
    {
        RegisterLogging();
        Logger.Info("------------------------");
        Logger.Info("Domain Integration Tests");
        Logger.Info("8.0.0.446");
        Logger.Info("------------------------");
        // A null ID list, or an empty host name or password, fails fixture construction here.
        Assert.NotNull(loginIds);
        Assert.IsFalse(string.IsNullOrEmpty(networkHost));
        Assert.IsFalse(string.IsNullOrEmpty(password));
        // the fixture names the run setting that holds the host (test.runsettings: this machine)
        NetworkHost = TestContext.Parameters.Get(networkHost, IPAddress.Loopback.ToString());
        // The password is held only as a SecureString; OneTimeSetUp turns it back into a string
        // for the server's user records.
        Password = PasswordEncryption.StringToSecureString(password);
        // Derived fixtures can pass an empty list here and call CreateTestClients later, since
        // that method appends.
        CreateTestClients(loginIds);
        Logger.Info("networkHost: " + NetworkHost);
        Logger.Info("password: ********");
    }

    public void CreateTestClients(IEnumerable<string> loginIds)
    {
        foreach (var loginId in loginIds)
        {
            TestClients.Add(new TestClient(true, loginId, "#" + loginId + "#"));
        }
    }

    #endregion

    #region Test Setup

    public virtual void OneTimeSetUp()
    {
        // Each client becomes a server user with the shared password, its login ID as number and a
        // Jabber ID on NetworkHost. It also becomes a contact tagged folder/all.
        Logger.Info("");
        // the PBX stand-in, with the fixture's users, also in its address book
        Pbx = PbxServer.Start(NetworkHost, 0, new PbxData
        {
            Users = TestClients.Select(testClient => new PbxUserData
            {
                LoginId = testClient.LoginId, Password = PasswordEncryption.StringFromSecureString(Password), Name = $"Tester, {testClient.LoginId}",
                Number = testClient.LoginId, JabberId = $"{testClient.LoginId}@{NetworkHost}", Email = $"{testClient.LoginId}@example.org"
            }).ToList(),
            Contacts = TestClients.Select(testClient => new PbxContactData
            {
                Id = testClient.LoginId, Tags = { "folder/all" },
                Values = { ["firstname"] = testClient.LoginId, ["familyname"] = "Tester", ["phone"] = testClient.LoginId }
            }).ToList()
        }, 0);
        // add custom certificate validation
        ServicePointManager.ServerCertificateValidationCallback += ServerCertificateValidationCallback;

        // initialize static SIP domain, should be first call into domain dll
        SipService.InitializeSipStack(true);
    }

    protected static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    public virtual void OneTimeTearDown()
    {
        Logger.Info("");
        // Logout runs before the callback is removed, the SIP stack is uninitialized and the
        // server is disposed, the reverse of the setup order.
        LogoutTestClients();
        // remove custom certificate validation
        ServicePointManager.ServerCertificateValidationCallback -= ServerCertificateValidationCallback;

        // release uninitialize static sip domain, should be last call into domain dll
        SipService.UnInitializeSipStack();
        Pbx.Dispose();
        Logger.Info("------------------------");
        Logger.Info("Done");
        Logger.Info("------------------------");
    }

    public virtual async Task SetUp()
    {
        Logger.Info("");
        // Once a login has failed, every later test stops here as Inconclusive rather than failing
        // on its own.
        if (_stopTests)
        {
            Assert.Inconclusive("Previous test failed");
        }

        foreach (var testClient in TestClients)
        {
            // Connected clients get the same known state before each test: soft phone as primary,
            // no redirections, call waiting on, empty call lists.
            if (!testClient.IsConnected)
            {
                continue;
            }

            await SetSoftPhoneAsPrimaryPhone(testClient);

            // switch of redirections
            await testClient.SwitchOffAllRedirections();

            await testClient.SetCallWaitingIndicationAsync(true);

            await testClient.ClearCallLists();
        }

        Logger.Info("Done");
    }

    public virtual async Task TearDown()
    {
        Logger.Info("");

        // Unlike SetUp, TearDown does not skip disconnected clients, and it hangs up all calls
        // before the resets.
        foreach (var testClient in TestClients)
        {
            _ = testClient.IsConnected;
            testClient.HangupAllCalls();
            await testClient.SwitchOffAllRedirections();

            await testClient.SetCallWaitingIndicationAsync(true);

            await testClient.ClearCallLists();
        }

        Logger.Info("Done");
    }

    public virtual void LoginTest()
    {
        Logger.Info("");
        var loginTasks = new List<Task>();
        // The SIP user agent must allow at least one account per client, since each logs in with
        // UseSoftPhone set.
        Assert.IsTrue(SipUserAgentBase.GetMaxAccounts() >= TestClients.Count);
        Logger.Info("Create login tasks");

        foreach (var testClient in TestClients)
        {
            loginTasks.Add(testClient.LoginAsync(
                new ConnectionSettings
                {
                    NetworkHost = NetworkHost,
                    UciPort = Pbx.Port,
                    LoginId = testClient.LoginId,
                    Password = Password,
                    UseSoftPhone = true
                }, LoginTimeoutSeconds));
            // Logins start half a second apart; with 3 clients the last one starts about 1 s after
            // the first.
            Thread.Sleep(500);
        }

        Logger.Info("Wait for login tasks");
        // A faulted login task makes WaitAll throw an AggregateException, failing the test before
        // the checks below.
        Task.WaitAll(loginTasks.ToArray());
        foreach (var testClient in TestClients)
        {
            // A client counts as logged in only when UCI is connected, SIP is registered, REST is
            // logged in and the client is not faulted; any miss sets _stopTests.
            if (!testClient.IsConnected)
            {
                Logger.Error("TestClient failed login. LoginId: " + testClient.LoginId + " UCI not registered -> stop tests");
                _stopTests = true;
            }

            if (!testClient.SipRegistered)
            {
                Logger.Error("TestClient failed login. LoginId: " + testClient.LoginId + " SIP not registered -> stop tests");
                _stopTests = true;
            }

            if (testClient.RestConnectionState != Models.Events.RestConnectionState.RestConnectionStateLoggedIn)
            {
                Logger.Error("TestClient failed login. LoginId: " + testClient.LoginId + " REST not registered -> stop tests");
                _stopTests = true;
            }

            if (testClient.IsFaulted)
            {
                Logger.Error("TestClient failed login. LoginId: " + testClient.LoginId + " is faulted -> stop tests");
                _stopTests = true;
            }

            // Asserting inside the loop ends the test at the first failed client, so later clients
            // are neither checked nor logged.
            Assert.IsFalse(_stopTests);
        }

        Logger.Info("Done");
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Checks that both ends of one call see each other: each side's own name and number must equal
    /// the other side's peer name and number.
    /// </summary>
    protected static void AssertArePeers(Services.Call.Phone.Models.CallParticipant caller, Services.Call.Phone.Models.CallParticipant called)
    {
        Assert.AreEqual(caller.OwnName, called.PeerName);
        Assert.AreEqual(caller.OwnNumber, called.PeerNumber);
        Assert.AreEqual(caller.PeerName, called.OwnName);
        Assert.AreEqual(caller.PeerNumber, called.OwnNumber);
    }

    /// <summary>
    /// Writes the primary phone only when it differs from the client's own soft phone, then reads
    /// it back to confirm the change.
    /// </summary>
    private static async Task SetSoftPhoneAsPrimaryPhone(TestClient testClient)
    {
        Assert.IsFalse(string.IsNullOrEmpty(testClient.OwnSoftPhoneId));
        var expectedPhoneId = testClient.OwnSoftPhoneId;

        var currentPhoneId = await testClient.GetPrimaryPhoneIdAsync();

        if (string.Equals(expectedPhoneId, currentPhoneId))
        {
            return;
        }

        // set client phone as primary phone
        Logger.Info("Change primary phone to " + testClient.OwnSoftPhoneId);
        await testClient.SetPrimaryPhoneIdAsync(testClient.OwnSoftPhoneId);

        Assert.AreEqual(testClient.OwnSoftPhoneId, await testClient.GetPrimaryPhoneIdAsync());
    }

    #endregion

    #region Private Functions

    private void LogoutTestClients()
    {
        Logger.Info("");
        // All logouts start at once and are awaited together; every client must then be
        // disconnected before any is disposed.
        Task.WaitAll(TestClients.Select(testClient => testClient.Logout()).ToArray());
        foreach (var testClient in TestClients)
        {
            Assert.IsFalse(testClient.IsConnected);
        }
        Logger.Info("Dispose test clients");
        foreach (var testClient in TestClients)
        {
            testClient.Dispose();
        }
        TestClients.Clear();
        Logger.Info("Done");
    }

    private static void RegisterLogging()
    {
        NLogConfigurator.Configure("Contoso Telephony", "Domain.IntegrationTests", true, 5);
    }

    /// <summary>
    /// Accepts a server certificate only when the platform's own check reported no SSL policy
    /// errors.
    /// </summary>
    private static bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == SslPolicyErrors.None;
    }

    #endregion
}
