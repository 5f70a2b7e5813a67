/*
 * Drives a timed call load test. A run of consecutive login IDs becomes the test clients; each
 * client then sets up busy-lamp-field searches and answers calls automatically, and some clients
 * place calls to group numbers or to one other client for a set number of minutes. Any fixture
 * argument can be replaced by a run setting with the parameter's name. Afterwards all calls are
 * stopped and drained, and totals of placed and connected calls plus search timing go to the log
 * and the test output. SetUp and TearDown wrap the shared reset with clearing of function keys.
 */
using System.Threading.Tasks;
using NUnit.Framework;
using CYTEREN.Utils;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.IntegrationTests;

/// <summary>
/// The host argument is again a run-setting name read by the base constructor. The rest, in order:
/// first ID, client count, password, minutes, maximum outbound calls, group and user
/// busy-lamp-field counts, then the switches for configured function keys, parallel search,
/// user-state subscriptions and call-list reading.
/// </summary>
[TestFixture("PbxHost", "200", 4, "password-placeholder", 0, 8, 5, 80, false, true, true, false)]
[NonParallelizable]
public class LoadTests : IntegrationTestsBase
{
    /// <summary>
    /// Final settings after the run-setting overrides; PlaceCallsTest copies the busy-lamp-field
    /// values and switches onto each client.
    /// </summary>
    private readonly int _callTestDurationMinutes;
    private readonly int _maxSimultaneousOutboundCallsCount;
    private readonly int _userBusyLampFieldCount;
    private readonly int _groupBusyLampFieldCount;
    private readonly bool _parallelBlfSearch;
    private readonly bool _useConfiguredFunctionKeys;
    private readonly bool _subscribeUserStates;
    private readonly bool _readCallList;
    private readonly NLog.Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

    public LoadTests(
        string networkHost,
        string firstLoginId,
        int loginIdCount,
        string password,
        int callTestDurationMinutes,
        int maxSimultaneousOutboundCallsCount,
        int groupBusyLampFieldCount,
        int userBusyLampFieldCount,
        bool useConfiguredFunctionKeys,
        bool parallelBlfSearch,
        bool subscribeUserStates,
        bool readCallList)
        : base(networkHost, new string[0], password)
    {
        // The base gets an empty login list, so clients are created only at the end of this
        // constructor, once the count is final. The SIP limits must fit every client and twice the
        // outbound call limit; e.g. 8 outbound calls need room for 16.
        Assert.IsTrue(SipUserAgentBase.GetMaxAccounts() >= loginIdCount);
        Assert.IsTrue(SipUserAgentBase.GetMaxCalls() >= (maxSimultaneousOutboundCallsCount * 2));

        // A non-empty run setting replaces the host the base resolved through its own lookup.
        var networkHostString = TestContext.Parameters["networkHost"];
        if (!string.IsNullOrEmpty(networkHostString))
        {
            NetworkHost = networkHostString;
        }

        var firstLoginIdString = TestContext.Parameters["firstLoginId"];
        if (!string.IsNullOrEmpty(firstLoginIdString))
        {
            firstLoginId = firstLoginIdString;
        }

        var loginIdCountString = TestContext.Parameters["loginIdCount"];
        if (!string.IsNullOrEmpty(loginIdCountString))
        {
            // A value that does not parse sets the count to 0, as int.TryParse does on failure, so
            // no clients are created. The other numeric settings also fall back to 0, and bool
            // settings fall back to false.
            _ = int.TryParse(loginIdCountString, out loginIdCount);
        }

        var passwordString = TestContext.Parameters["password"];
        if (!string.IsNullOrEmpty(passwordString))
        {
            // Replaces the password the base stored from the fixture argument.
            Password = PasswordEncryption.StringToSecureString(passwordString);
        }

        var callTestDurationMinutesString = TestContext.Parameters["callTestDurationMinutes"];
        if (!string.IsNullOrEmpty(callTestDurationMinutesString))
        {
            _ = int.TryParse(callTestDurationMinutesString, out callTestDurationMinutes);
        }

        var maxSimultaneousOutboundCallsCountString =
            TestContext.Parameters["maxSimultaneousOutboundCallsCount"];
        if (!string.IsNullOrEmpty(maxSimultaneousOutboundCallsCountString))
        {
            _ = int.TryParse(maxSimultaneousOutboundCallsCountString, out maxSimultaneousOutboundCallsCount);
        }

        var groupBusyLampFieldCountString = TestContext.Parameters["groupBusyLampFieldCount"];
        if (!string.IsNullOrEmpty(groupBusyLampFieldCountString))
        {
            _ = int.TryParse(groupBusyLampFieldCountString, out groupBusyLampFieldCount);
        }

        var userBusyLampFieldCountString = TestContext.Parameters["userBusyLampFieldCount"];
        if (!string.IsNullOrEmpty(userBusyLampFieldCountString))
        {
            _ = int.TryParse(userBusyLampFieldCountString, out userBusyLampFieldCount);
        }

        var useConfiguredFunctionKeysString = TestContext.Parameters["useConfiguredFunctionKeys"];
        if (!string.IsNullOrEmpty(useConfiguredFunctionKeysString))
        {
            _ = bool.TryParse(useConfiguredFunctionKeysString, out useConfiguredFunctionKeys);
        }

        var parallelBlfSearchString = TestContext.Parameters["parallelBlfSearch"];
        if (!string.IsNullOrEmpty(parallelBlfSearchString))
        {
            _ = bool.TryParse(parallelBlfSearchString, out parallelBlfSearch);
        }

        var subscribeUserStatesString = TestContext.Parameters["subscribeUserStates"];
        if (!string.IsNullOrEmpty(subscribeUserStatesString))
        {
            _ = bool.TryParse(subscribeUserStatesString, out subscribeUserStates);
        }

        var readCallListString = TestContext.Parameters["readCallList"];
        if (!string.IsNullOrEmpty(readCallListString))
        {
            _ = bool.TryParse(readCallListString, out readCallList);
        }

        _callTestDurationMinutes = callTestDurationMinutes;
        _maxSimultaneousOutboundCallsCount = maxSimultaneousOutboundCallsCount;
        _groupBusyLampFieldCount = groupBusyLampFieldCount;
        _userBusyLampFieldCount = userBusyLampFieldCount;
        _parallelBlfSearch = parallelBlfSearch;
        _useConfiguredFunctionKeys = useConfiguredFunctionKeys;
        _subscribeUserStates = subscribeUserStates;
        _readCallList = readCallList;
        // Set before any client is created.
        TestClient.SetMaximumOutboundCallCount(_maxSimultaneousOutboundCallsCount);
        CreateTestClients(CreateContinuousLoginIds(firstLoginId, loginIdCount));
    }

    /// <summary>
    /// Counts up rangeCount IDs from rangeStart, zero-padded to its length: "200" with 4 gives 200
    /// to 203, and "0098" with 3 gives 0098, 0099, 0100. A non-numeric start fails the assert.
    /// </summary>
    private static IEnumerable<string> CreateContinuousLoginIds(string rangeStart, int rangeCount)
    {
        var retVal = new List<string>();
        Assert.IsTrue(int.TryParse(rangeStart, out var start));
        for (var i = start; i < start + rangeCount; i++)
        {
            retVal.Add(i.ToString("D" + rangeStart.Length));
        }

        return retVal;
    }

    #region Test Setup

    [OneTimeSetUp]
    public override void OneTimeSetUp()
    {
        base.OneTimeSetUp();
    }

    [OneTimeTearDown]
    public override void OneTimeTearDown()
    {
        base.OneTimeTearDown();
    }

    [SetUp]
    [Timeout(30000)]
    public override async Task SetUp()
    {
        // The shared reset runs first, then connected clients lose their function keys, so each
        // test starts with none.
        await base.SetUp();

        foreach (var testClient in TestClients)
        {
            if (!testClient.IsConnected)
            {
                continue;
            }

            await testClient.ClearFunctionKeysAsync();
        }
    }

    [TearDown]
    [Timeout(30000)]
    public override async Task TearDown()
    {
        // Function keys are cleared before the base TearDown, the reverse of SetUp's order.
        foreach (var testClient in TestClients)
        {
            if (!testClient.IsConnected)
            {
                continue;
            }

            await testClient.ClearFunctionKeysAsync();
        }

        await base.TearDown();
    }

    [Test]
    [NonParallelizable]
    [Order(1)]
    public override void LoginTest()
    {
        base.LoginTest();
    }

    #endregion

    #region Test(s)

    [Test]
    [NonParallelizable]
    public async Task PlaceCallsTest()
    {
        Logger.Info("LoadTestStats: Start test");        
        // perform all test actions on non ui thread
        await Task.Run(async () =>
        {
            Logger.Info("");
            Assert.IsTrue(TestClients.Count > 0);

            var groupNumbers = new List<string>();
            var availableUserNumbers = new List<string>();
            var groupAccountIds = new List<string>();
            var userAccountIds = new List<string>();
            var countGroupMembers = 0;
            // The first pass collects each client's internal number and account ID and counts
            // group members. It adds each group number and group account ID once, however many
            // members share it.
            foreach (var testClient in TestClients)
            {
                availableUserNumbers.Add(await testClient.GetInternalNumberAsync());
                userAccountIds.Add(await testClient.GetAccountIdAsync());
                if (!testClient.IsGroupMember)
                {
                    continue;
                }

                countGroupMembers++;
                foreach (var groupNumber in testClient.GroupNumbers)
                {
                    if (!groupNumbers.Contains(groupNumber))
                    {
                        groupNumbers.Add(groupNumber);
                    }
                }

                foreach (var accountId in testClient.GroupAccountIds)
                {
                    if (!groupAccountIds.Contains(accountId))
                    {
                        groupAccountIds.Add(accountId);
                    }
                }
            }

            foreach (var testClient in TestClients)
            {
                // Every client gets the same limits and switches, then loads its busy-lamp-field
                // configuration and lists from the account IDs collected above.
                testClient.MaxCountGroupBlf = _groupBusyLampFieldCount;
                testClient.MaxCountUserBlf = _userBusyLampFieldCount;
                testClient.ParallelBlfSearch = _parallelBlfSearch;
                testClient.SubscribeUserStates = _subscribeUserStates;
                testClient.ReadCallList = _readCallList;
                testClient.UseConfiguredFunctionKeys = _useConfiguredFunctionKeys;
                await testClient.InitBlfConfigAndListLoading(groupAccountIds, userAccountIds);
            }

            // Up to as many non-member clients as there are group members call the groups; group
            // members never place calls.
            var maxCountGroupCallers = countGroupMembers;
            var countGroupCallers = 0;
            var countCommonCallers = 0;
            foreach (var testClient in TestClients)
            {
                // Auto answer is set before the number check, so a client already chosen as a
                // callee still answers. Clients reached after the break below never get it.
                testClient.AutoAnswerCalls = true;
                var ownInternalNumber = await testClient.GetInternalNumberAsync();
                // A client missing from the list was already taken as a callee, so it only answers
                // and keeps call waiting as SetUp left it. Example with four non-member clients
                // numbered 200 to 203: the first calls 201, the second skips here, the third calls
                // 203, the fourth skips, giving two common callers.
                if (!availableUserNumbers.Contains(ownInternalNumber))
                {
                    continue;
                }

                availableUserNumbers.Remove(ownInternalNumber);
                await testClient.SetCallWaitingIndicationAsync(false);

                // distinct client to call groups or common user
                if (testClient.IsGroupMember)
                {
                    continue;
                }

                if (countGroupCallers < maxCountGroupCallers)
                {
                    countGroupCallers++;
                    testClient.AutomaticallyPlaceCallsToGroupNumbers(groupNumbers);
                    _logger.Info(testClient.LoginId + " calls groups " + StringExtensions.StringListToQuotedString(groupNumbers));

                    continue;
                }

                // When no number is left the loop stops, and the remaining clients get no call
                // settings at all.
                if (availableUserNumbers.Count == 0)
                {
                    break;
                }

                // common user calls each other
                var calledInternalNumber = availableUserNumbers[0];
                availableUserNumbers.Remove(calledInternalNumber);
                testClient.AutomaticallyPlaceCallsToPeer(calledInternalNumber);
                _logger.Info(testClient.LoginId + " calls number " + calledInternalNumber);
                countCommonCallers++;
            }

            // wait some time
            var endTime = DateTime.Now + TimeSpan.FromMinutes(_callTestDurationMinutes);
            // The wait polls every five seconds, so it can run up to five seconds past the set
            // duration.
            while (DateTime.Now <= endTime)
            {
                Thread.Sleep(5000);
            }

            // stop calls on clients
            foreach (var testClient in TestClients)
            {
                // Searches and call placement stop before the hangup, so the hangup is not
                // followed by newly placed calls.
                testClient.StopAutomaticallySearchBusyLampFields();
                testClient.StopAutomaticCallsToPeer();
                testClient.HangupAllCalls();
            }

            // wait some seconds to drain all calls before testing the call list
            try
            {
                // Waits for each client in turn to have no call groups, passing 30 as the limit.
                // An exception is only logged, so a slow drain does not fail the test, but it ends
                // the waiting for the remaining clients.
                foreach (var testClient in TestClients)
                {
                    await testClient.WaitForCallGroupCount(0, 30);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }


            var countPlaced = 0;
            var countConnected = 0;
            foreach (var testClient in TestClients)
            {
                countPlaced += testClient.CountPlacedCalls;
                countConnected += testClient.CountConnectedCalls;
            }

            _logger.Info("LoadTestStats: Server " + NetworkHost);
            _logger.Info("LoadTestStats: Group account IDs: " + StringExtensions.StringListToQuotedString(groupAccountIds));
            _logger.Info($"LoadTestStats: Count group callers:  {countGroupCallers}");
            _logger.Info($"LoadTestStats: Count common callers: {countCommonCallers}");
            _logger.Info($"LoadTestStats: Max count simultaneous outbound calls: {_maxSimultaneousOutboundCallsCount}");
            _logger.Info($"LoadTestStats: Max count of group BLF: {_groupBusyLampFieldCount}");
            _logger.Info($"LoadTestStats: Max count of user BLF: {_userBusyLampFieldCount}");
            _logger.Info($"LoadTestStats: Use configured BLF: {_useConfiguredFunctionKeys}");
            _logger.Info($"LoadTestStats: Read call list: {_readCallList}");
            _logger.Info($"LoadTestStats: Count calls placed: {countPlaced}");
            _logger.Info($"LoadTestStats: Count calls connected: {countConnected}");
            
            // The same figures also go to the NUnit test output, so they appear in the test result
            // as well as in the log.
            await TestContext.Out.WriteLineAsync("LoadTestStats:");
            await TestContext.Out.WriteLineAsync("Server " + NetworkHost);
            await TestContext.Out.WriteLineAsync("Group account IDs: " + StringExtensions.StringListToQuotedString(groupAccountIds));
            await TestContext.Out.WriteLineAsync($"Count group callers:  {countGroupCallers}");
            await TestContext.Out.WriteLineAsync($"Count common callers: {countCommonCallers}");
            await TestContext.Out.WriteLineAsync($"Max count simultaneous outbound calls: {_maxSimultaneousOutboundCallsCount}");
            await TestContext.Out.WriteLineAsync($"Max count of group BLF: {_groupBusyLampFieldCount}");
            await TestContext.Out.WriteLineAsync($"Max count of user BLF: {_userBusyLampFieldCount}");
            await TestContext.Out.WriteLineAsync($"Use configured BLF: {_useConfiguredFunctionKeys}");
            await TestContext.Out.WriteLineAsync($"Read call list: {_readCallList}");
            await TestContext.Out.WriteLineAsync($"Count calls placed: {countPlaced}");
            await TestContext.Out.WriteLineAsync($"Count calls connected: {countConnected}");
            // Search timing is gathered only when clients search busy-lamp fields themselves
            // rather than using configured function keys.
            if (!_useConfiguredFunctionKeys)
            {
                // These start values let the first duration become both minimum and maximum; with
                // no durations at all they are reset to 0 below.
                var minSearchDuration = double.MaxValue;
                var maxSearchDuration = double.MinValue;
                double sumSearchDuration = 0;
                var countSearches = 0;
                foreach (var testClient in TestClients)
                {
                    foreach (var blfSearchDuration in testClient.BlfSearchDurations)
                    {
                        sumSearchDuration += blfSearchDuration;
                        if (blfSearchDuration < minSearchDuration)
                        {
                            minSearchDuration = blfSearchDuration;
                        }

                        if (blfSearchDuration > maxSearchDuration)
                        {
                            maxSearchDuration = blfSearchDuration;
                        }

                        countSearches++;
                    }
                }

                if (countSearches == 0)
                {
                    minSearchDuration = maxSearchDuration = 0;
                }

                // Math.Max avoids dividing by zero when no search ran; the average is then 0.
                var avgDuration = sumSearchDuration / Math.Max(countSearches, 1);

                double deviation = 0;
                foreach (var testClient in TestClients)
                {
                    foreach (var blfSearchDuration in testClient.BlfSearchDurations)
                    {
                        deviation += Math.Pow(blfSearchDuration - avgDuration, 2);
                    }
                }

                // Population standard deviation, dividing by the count rather than count minus
                // one: durations 100, 200 and 300 give average 200 and deviation √(20000/3) ≈
                // 81.6.
                deviation = Math.Sqrt(deviation / Math.Max(countSearches, 1));

                _logger.Info($"LoadTestStats: Count blf searches: {countSearches}");
                _logger.Info($"LoadTestStats: Parallel search: {_parallelBlfSearch}");
                _logger.Info($"LoadTestStats: Sequential search: {!_parallelBlfSearch}");
                _logger.Info($"LoadTestStats: Subscribe user states: {_subscribeUserStates}");
                _logger.Info($"LoadTestStats: Search duration: {minSearchDuration} / {avgDuration} / {maxSearchDuration}, deviation {deviation}");
                // The same values again, read as milliseconds and shown as TimeSpans.
                _logger.Info($"LoadTestStats: Search duration: {TimeSpan.FromMilliseconds(minSearchDuration)} / {TimeSpan.FromMilliseconds(avgDuration)} / {TimeSpan.FromMilliseconds(maxSearchDuration)}, deviation {TimeSpan.FromMilliseconds(deviation)}");

                await TestContext.Out.WriteLineAsync($"Count blf searches: {countSearches}");
                await TestContext.Out.WriteLineAsync($"Parallel search: {_parallelBlfSearch}");
                await TestContext.Out.WriteLineAsync($"Sequential search: {!_parallelBlfSearch}");
                await TestContext.Out.WriteLineAsync($"Subscribe user states: {_subscribeUserStates}");
                await TestContext.Out.WriteLineAsync($"Search duration: {minSearchDuration} / {avgDuration} / {maxSearchDuration}, deviation {deviation}");
                await TestContext.Out.WriteLineAsync($"Search duration: {TimeSpan.FromMilliseconds(minSearchDuration)} / {TimeSpan.FromMilliseconds(avgDuration)} / {TimeSpan.FromMilliseconds(maxSearchDuration)}, deviation {TimeSpan.FromMilliseconds(deviation)}");
            }
        });

        Logger.Info("LoadTestStats: Test done");
    }

    #endregion
}
