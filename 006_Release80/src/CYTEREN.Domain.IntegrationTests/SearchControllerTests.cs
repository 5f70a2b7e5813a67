using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

using NLog;

using NUnit.Framework;


namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// Test cases for the search.
    /// None of these tests are parallelized.
    /// </summary>
    [TestFixture("PbxHost", new[] { "11", "12", "13" }, "<password>")]
    [NonParallelizable]
    public class SearchControllerTests : IntegrationTestsBase
    {
        #region Constructors

        public SearchControllerTests(string networkHost, string[] loginIds, string password)
          : base(networkHost, loginIds, password)
        {
        }

        #endregion

        #region Setups and Teardowns

        /// <summary>
        /// Start PhoneIM system and shutdown afterwards.
        /// </summary>
        [OneTimeSetUp]
        public override void OneTimeSetUp()
        {
            base.OneTimeSetUp();
        }

        /// <summary>
        /// Shutdown the PhoneIM system.
        /// </summary>
        [OneTimeTearDown]
        public override void OneTimeTearDown()
        {
            base.OneTimeTearDown();
        }

        /// <summary>
        /// Setup for the individual test cases.
        /// </summary>
        [SetUp]
        [Timeout(30_000)]
        public override async Task SetUp()
        {
            await base.SetUp();
        }

        /// <summary>
        /// Cleanup for the individual test cases.
        /// </summary>
        [TearDown]
        [Timeout(30_000)]
        public override async Task TearDown()
        {
            await base.TearDown();
        }

        #endregion

        #region Tests

        /// <summary>
        /// Verify the login and logout.
        /// </summary>
        [Test]
        [NonParallelizable]
        [Order(1)]
        public override void LoginTest()
        {
            base.LoginTest();
        }

        /// <summary>
        /// Test search features.
        /// </summary>
        [Test]
        [NonParallelizable]
        public async Task SearchControllerTest()
        {
            Logger.Info("");
            // Task.Run moves the blocking Wait calls below onto a thread-pool thread.
            await Task.Run(() =>
            {
                Assert.IsTrue(TestClients.Count >= 1);

                // Index 0 is safe only because of the count check above.
                var alice = TestClients[0];

                string name = string.Empty;
                // name is read right after Subscribe, so it holds a value only if
                // OwnUserNameChanged emits one during the Subscribe call.
                alice.OwnUserNameChanged.Subscribe(x =>
                {
                    name = x;
                });
                // The name must contain ", ", or IndexOf returns -1 and Substring throws. For
                // example, "Doe, Jane" gives "Doe".
                int index = name.IndexOf(", ", StringComparison.InvariantCulture);
                string firstNameSearch = name.Substring(0, index);

                // No search has run yet, so all three result lists start empty.
                Assert.AreEqual(0, alice.ObservableSearchResultUsers.Count);
                Assert.AreEqual(0, alice.ObservableSearchResultAddressBook.Count);
                Assert.AreEqual(0, alice.ObservableSearchResultOutlook.Count);

                // Alice search nothing found
                alice.Search("some");

                // Alice search nothing found
                alice.Search("thing");

                // Alice will find Alice, Bob, and Charlie
                alice.Search(firstNameSearch);

                // wait for this search to finish (SearchFinished names the search)
                alice.SearchFinished.FirstAsync(x => x == firstNameSearch).Timeout(TimeSpan.FromSeconds(20)).Do(x =>
                {
                    // These asserts run only when the finished search matches firstNameSearch, so
                    // finishes of "some" and "thing" are skipped. After 20 seconds, Timeout makes
                    // Wait throw and fail the test.
                    Assert.IsTrue(alice.ObservableSearchResultUsers.Count > 0);
                    Assert.IsTrue(alice.ObservableSearchResultAddressBook.Count > 0);
                    Assert.AreEqual(0, alice.ObservableSearchResultOutlook.Count);
                }).Wait();

                // The cleanup will remove the search string and with it removing all search results
                alice.Search(string.Empty);
                // The filter on string.Empty keeps this wait from being satisfied by an earlier
                // search.
                alice.SearchFinished.FirstAsync(x => x == string.Empty).Timeout(TimeSpan.FromSeconds(20)).Do(x =>
                {
                    Assert.AreEqual(0, alice.ObservableSearchResultUsers.Count);
                    Assert.AreEqual(0, alice.ObservableSearchResultAddressBook.Count);
                    Assert.AreEqual(0, alice.ObservableSearchResultOutlook.Count);
                }).Wait();
            });
            Logger.Info("Done");
        }
        #endregion
    }
}
