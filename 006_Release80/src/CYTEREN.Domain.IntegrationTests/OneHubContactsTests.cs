/*
 * Integration tests that log alice in over UCI and then exercise the newer services. They cover
 * contact creation, search and number resolution, contact validation, favourite categories, group
 * log-on, module activation and the VIP list file. SetUp builds the UCI and REST services once per
 * test, all sharing one event service, and registers some of them in Splat's Locator. Each test
 * then wraps one of those shared services in the service under test. Every wait on a reactive
 * stream is bounded by Timeout, so a missing event fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

using DynamicData;

using NUnit.Framework;

using Splat;

using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Events;
using CYTEREN.Domain.Services.Contact;
using CYTEREN.Domain.Services.Contact.Models;
using CYTEREN.Domain.Services.ContactResolver;
using CYTEREN.Domain.Services.Events;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Favorite;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.Domain.Services.Group;
using CYTEREN.Domain.Services.Module;
using CYTEREN.Domain.Services.Rest;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Domain.Services.Search;
using CYTEREN.Domain.Services.Uci;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Vip;
using CYTEREN.Utils;

namespace CYTEREN.Domain.IntegrationTests
{
    /// <summary>
    /// The newer contact, search, favourite, group, module and VIP services, logged in as alice against the PBX stand-in over the
    /// older UCI and REST services.
    /// </summary>
    [TestFixture]
    public class OneHubContactsTests : PbxStandInTests
    {
        /// <summary>
        /// Upper bound for every awaited observable here; when it passes, Timeout raises a
        /// TimeoutException that fails the test.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Rebuilt in each SetUp; the REST services share one RestLoginService and the UCI services
        /// share one UciConnectionService.
        /// </summary>
        private RestContactsService _restContactsService;
        private RestFunctionKeysService _restFunctionKeysService;
        private UciGroupService _uciGroupService;
        private UciModuleService _uciModuleService;

        [SetUp]
        public async Task SetUp()
        {
            // A single event service, set up with the UCI and REST connection-state event types,
            // is handed to every service built in SetUp.
            var eventService = new EventService(new List<EventType> { EventType.UciConnectionStateEvent, EventType.RestConnectionStateEvent });
            var restLoginService = new RestLoginService(eventService);
            var uciConnectionService = new UciConnectionService(eventService);
            _restContactsService = new RestContactsService(restLoginService, eventService);
            _restFunctionKeysService = new RestFunctionKeysService(restLoginService, eventService);
            _uciGroupService = new UciGroupService(uciConnectionService, eventService);
            _uciModuleService = new UciModuleService(uciConnectionService, eventService);
            // Splat's GetService returns the most recent registration, so this SetUp's instances
            // take over from those of the previous test.
            Locator.CurrentMutable.RegisterConstant<IEventService>(eventService);
            Locator.CurrentMutable.RegisterConstant<IUciAccountService>(new UciAccountService(uciConnectionService, eventService));
            Locator.CurrentMutable.RegisterConstant<IRestContactsService>(_restContactsService);

            // Only the UCI connection gets an explicit login, with alice's id and a password
            // converted to a SecureString.
            uciConnectionService.Login(new ConnectionSettings
            {
                NetworkHost = PbxHost,
                UciPort = Pbx.Port,
                LoginId = "alice",
                Password = PasswordEncryption.StringToSecureString("alice")
            });
            // Login is not awaited, so SetUp blocks here until the group service first reports
            // true on IsConnected, or fails after Timeout.
            await _uciGroupService.IsConnected.FirstAsync(isConnected => isConnected).Timeout(Timeout);
        }

        [Test]
        public async Task CreatedContactIsFoundBySearchAndResolvedFromItsNumber()
        {
            var contactService = new OneHubContactService(_restContactsService);
            // Single throws unless the server offers exactly one Private folder.
            var privateFolder = (await contactService.GetFoldersAsync()).Single(folder => folder.FolderType == OneHubContactFolderType.Private);
            // The scheme's blocks are filled in place and sent as the new contact; the flattened
            // list holds the same attribute objects, so setting Value changes the blocks.
            var blocks = (await contactService.GetSchemeAsync()).DetailBlocks;
            var attributes = blocks.SelectMany(block => block.ContactAttributes).ToList();
            attributes.First(attribute => attribute.ContactDisplayType == OneHubContactDisplayType.DisplayTextFirst).Value = "Zora";
            attributes.First(attribute => attribute.ContactDisplayType == OneHubContactDisplayType.DisplayTextLast).Value = "Quist";
            attributes.First(attribute => attribute.ContactDisplayType == OneHubContactDisplayType.TELEPHONE).Value = "0221 5550199";

            // CreateContactAsync reports success as a bool, which must be true before searching.
            Assert.IsTrue(await contactService.CreateContactAsync(blocks, privateFolder.Id));

            using var searchService = new SearchService();
            // Subscribed before Search is called, so a search that finishes quickly is still seen;
            // "quist" is the id passed as Search's second argument.
            var searchFinished = searchService.SearchFinished.FirstAsync(searchId => searchId == "quist").Timeout(Timeout);
            searchService.Search("Quist", "quist", includeUsers: false, includePhoneCalls: true);
            await searchFinished;
            // Single fails if the search returns anything besides the new contact.
            var found = (await searchService.SearchResults().ToCollection().FirstAsync()).Single().ResolvedContact;
            Assert.AreEqual("Zora Quist", found.Name);
            Assert.AreEqual("0221 5550199", found.PhoneNumbers.Single().ResolvedNumber);

            // The number is given without the space it was stored with ("02215550199" against
            // "0221 5550199") and must still resolve to the name.
            Assert.AreEqual("Zora Quist", await new ContactResolverService(_restContactsService, contactService).ResolveNumberToNameAsync("02215550199"));
        }

        [Test]
        public async Task EditedContactWithInvalidEmailHasErrors()
        {
            var contactService = new OneHubContactService(_restContactsService);
            // "c1" is a contact the server already holds; the test expects it to be Dora Miller.
            using var contact = await contactService.GetContactAsync("c1");
            Assert.AreEqual("Dora Miller", contact.DisplayName);
            var email = contact.ContactBlocks.SelectMany(block => block.ContactAttributes)
                .Single(attribute => attribute.ContactDisplayType == OneHubContactDisplayType.EMAIL);

            // HasErrors follows Value at once: true for the malformed address, false again after a
            // valid one.
            email.Value = "not an address";
            Assert.IsTrue(contact.HasErrors);
            email.Value = "dora@example.com";
            Assert.IsFalse(contact.HasErrors);
        }

        [Test]
        public async Task AddedFavoriteIsKept()
        {
            // Created through one service instance and read back through a fresh one, so the
            // category has to come from the server rather than from the first instance.
            await new OneHubFavoriteService(_restFunctionKeysService).CreateFavoriteCategoryAsync("Suppliers", 1,
                new IOneHubNewFavorite[] { new OneHubNewDirectCallFavorite("Pizza", 1, "02215550123") });

            var favoriteService = new OneHubFavoriteService(_restFunctionKeysService);
            // Waits for the first snapshot with at least one category; Single then requires
            // exactly one.
            var category = (await favoriteService.Connect().ToCollection().FirstAsync(categories => categories.Count > 0).Timeout(Timeout)).Single();
            Assert.AreEqual("Suppliers", category.Name);
            var favorite = category.Favorites.Single();
            Assert.AreEqual("Pizza", favorite.Name);
            // The cast throws if the favourite's content is not a direct-call favourite.
            Assert.AreEqual("02215550123", ((OneHubDirectCallFavoriteContent)favorite.Content).PhoneNumber);
        }

        [Test]
        public async Task MovedFavoriteTakesItsNewPosition()
        {
            var favoriteService = new OneHubFavoriteService(_restFunctionKeysService);
            await favoriteService.CreateFavoriteCategoryAsync("Suppliers", 1, new IOneHubNewFavorite[]
            {
                new OneHubNewDirectCallFavorite("Pizza", 1, "02215550123"), new OneHubNewDirectCallFavorite("Taxi", 2, "02215550124")
            });
            var taxi = favoriteService.GetFavoriteCategories().Single().Favorites.Single(favorite => favorite.Name == "Taxi");

            // Moving Taxi from position 2 to 1 must reorder the list to Taxi, Pizza.
            await favoriteService.MoveFavoriteAsync(taxi.Id, 1);

            CollectionAssert.AreEqual(new[] { "Taxi", "Pizza" }, favoriteService.GetFavoriteCategories().Single().Favorites.Select(favorite => favorite.Name));
        }

        [Test]
        public async Task GroupLogOnIsSeenInTheMembership()
        {
            var groupService = new OneHubGroupService(_uciGroupService);
            // The single membership starts logged off; the same object is then watched for the
            // change.
            var membership = (await groupService.Connect().ToCollection().FirstAsync(memberships => memberships.Count > 0).Timeout(Timeout)).Single();
            Assert.IsFalse(membership.IsLoggedOn);

            await groupService.LogOnAsync("g1");

            // The membership read before LogOnAsync must itself push true, so it updates in place.
            Assert.IsTrue(await membership.IsLoggedOnChanged.FirstAsync(isLoggedOn => isLoggedOn).Timeout(Timeout));
        }

        [Test]
        public async Task ActivatedModuleIsSeenActive()
        {
            var moduleService = new OneHubModuleService(_uciModuleService);
            var module = (await moduleService.Connect().ToCollection().FirstAsync(modules => modules.Count > 0).Timeout(Timeout)).Single();
            Assert.IsFalse(module.IsActive);

            await moduleService.ActivateModuleAsync(module.Id);

            // The module object read before activation must push true on IsActiveChanged.
            Assert.IsTrue(await module.IsActiveChanged.FirstAsync(isActive => isActive).Timeout(Timeout));
        }

        [Test]
        public void ReplacedVipListIsKept()
        {
            // A new GUID in the name gives each run its own file.
            var filePath = Path.Combine(Path.GetTempPath(), $"vips-{Guid.NewGuid()}.xml");
            // Each VipService is a new instance over the same file. The second Replace must
            // overwrite the first list rather than merge with it, so the third instance reads only
            // "203".
            new VipService(filePath: filePath).Replace(new List<string> { "202", "203" });
            new VipService(filePath: filePath).Replace(new List<string> { "203" });

            CollectionAssert.AreEqual(new[] { "203" }, new VipService(filePath: filePath).Vips);
            File.Delete(filePath);
        }
    }
}
