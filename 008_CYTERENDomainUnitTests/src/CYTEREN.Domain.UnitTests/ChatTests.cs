/*
 * Exercises RosterPresence.TryConvertPresence, which turns a Smack presence stanza into the app's
 * RosterPresence. Only stanzas of type available or unavailable convert. Null and the subscription
 * and error types return false with a null result. One builder per type is kept and changed in
 * place between conversions, so priority, status, mode and sender carry over from one assert block
 * to the next. The asserts cover default values, the mapping from presence mode to
 * XmppPresenceState, and IsCyterenClient, which depends on the resource part of the sender JID.
 */
using System.Linq;
using NUnit.Framework;
using org.jivesoftware.smack.packet;
using org.jxmpp.jid;
using org.jxmpp.jid.impl;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Models.Events;


namespace CYTEREN.Domain.UnitTests
{
    [TestFixture]
    public class ChatTests
    {
        [Test]
        public void TestPresenceConverter()
        {
            // These stay builders rather than built stanzas so the later
            // setPriority/setStatus/setMode/from calls can change them and build() can be called
            // again.
            var vcardUpdate = StanzaBuilder.buildPresence().ofType(Presence.Type.available);
            var converted = StanzaBuilder.buildPresence().ofType(Presence.Type.unavailable);
            var converted2 = StanzaBuilder.buildPresence().ofType(Presence.Type.subscribe);
            var converted3 = StanzaBuilder.buildPresence().ofType(Presence.Type.subscribed);
            var converted4 = StanzaBuilder.buildPresence().ofType(Presence.Type.unsubscribe);
            var converted5 = StanzaBuilder.buildPresence().ofType(Presence.Type.unsubscribed);
            var converted6 = StanzaBuilder.buildPresence().ofType(Presence.Type.error);

            // x is reused as the out target for every call; each assert block checks only the
            // value from the call just before it.
            RosterPresence x;

            // Null input and the subscribe, subscribed, unsubscribe, unsubscribed and error types
            // must all return false and set x to null.
            Assert.IsFalse(RosterPresence.TryConvertPresence(null, out x));
            Assert.IsNull(x);
            Assert.IsFalse(RosterPresence.TryConvertPresence(converted2.build(), out x));
            Assert.IsNull(x);
            Assert.IsFalse(RosterPresence.TryConvertPresence(converted3.build(), out x));
            Assert.IsNull(x);
            Assert.IsFalse(RosterPresence.TryConvertPresence(converted4.build(), out x));
            Assert.IsNull(x);
            Assert.IsFalse(RosterPresence.TryConvertPresence(converted5.build(), out x));
            Assert.IsNull(x);
            Assert.IsFalse(RosterPresence.TryConvertPresence(converted6.build(), out x));
            Assert.IsNull(x);

            Assert.IsTrue(RosterPresence.TryConvertPresence(vcardUpdate.build(), out x));
            Assert.IsNotNull(x);
            // A bare available stanza converts to priority 0, an empty or null message, a null Jid
            // and IsCyterenClient false.
            Assert.AreEqual(0, x.Priority);
            Assert.AreEqual(Domain.Models.Events.XmppPresenceState.Available, x.State);
            Assert.IsTrue(string.IsNullOrEmpty(x.Message));
            Assert.IsNull(x.Jid);
            Assert.IsFalse(x.IsCyterenClient);

            Assert.IsTrue(RosterPresence.TryConvertPresence(converted.build(), out x));
            Assert.IsNotNull(x);
            Assert.AreEqual(0, x.Priority);
            Assert.AreEqual(Domain.Models.Events.XmppPresenceState.Unavailable, x.State);
            Assert.IsTrue(string.IsNullOrEmpty(x.Message));
            Assert.IsNull(x.Jid);
            Assert.IsFalse(x.IsCyterenClient);

            // From here the builder keeps priority 42 and status "test" for all later blocks. Only
            // mode and sender change.
            vcardUpdate.setPriority(42);
            vcardUpdate.setStatus("test");
            vcardUpdate.setMode(Presence.Mode.available);
            // A bare JID has no resource, so IsCyterenClient stays false even with priority,
            // status and mode set.
            vcardUpdate.from(JidCreate.bareFrom("42@pbx.com"));

            Assert.IsTrue(RosterPresence.TryConvertPresence(vcardUpdate.build(), out x));
            Assert.IsNotNull(x);
            Assert.AreEqual(42, x.Priority);
            Assert.AreEqual(Domain.Models.Events.XmppPresenceState.Available, x.State);
            Assert.AreEqual("test", x.Message);
            Assert.AreEqual("42@pbx.com", x.Jid.toString());
            Assert.IsFalse(x.IsCyterenClient);

            vcardUpdate.setMode(Presence.Mode.away);
            // The full JID keeps its resource ("gaim") in x.Jid, but that resource is not one of
            // the recognised client names, so the flag stays false.
            vcardUpdate.from(JidCreate.fullFrom("42@pbx.com/gaim"));

            Assert.IsTrue(RosterPresence.TryConvertPresence(vcardUpdate.build(), out x));
            Assert.IsNotNull(x);
            Assert.AreEqual(42, x.Priority);
            Assert.AreEqual(Domain.Models.Events.XmppPresenceState.Away, x.State);
            Assert.AreEqual("test", x.Message);
            Assert.AreEqual("42@pbx.com/gaim", x.Jid.toString());
            Assert.IsFalse(x.IsCyterenClient);

            // Modes map one-to-one: available→Available, away→Away, chat→FreeForChat,
            // dnd→DoNotDisturb, xa→ExtendedAway.
            vcardUpdate.setMode(Presence.Mode.chat);
            // Each resource from here on ("CYTEREN UCC", "CyterenWindows", "Cyteren UCC Client
            // Mac", "Cyteren iOS Client", "CyterenAndroid") must set IsCyterenClient, including
            // the different casing and spacing.
            vcardUpdate.from(JidCreate.fullFrom("42@pbx.com/CYTEREN UCC something"));
            Assert.IsTrue(RosterPresence.TryConvertPresence(vcardUpdate.build(), out x));
            Assert.IsNotNull(x);
            Assert.AreEqual(XmppPresenceState.FreeForChat, x.State);
            Assert.IsTrue(x.IsCyterenClient);

            vcardUpdate.setMode(Presence.Mode.dnd);
            vcardUpdate.from(JidCreate.fullFrom("42@pbx.com/CyterenWindows something"));
            Assert.IsTrue(RosterPresence.TryConvertPresence(vcardUpdate.build(), out x));
            Assert.IsNotNull(x);
            Assert.AreEqual(XmppPresenceState.DoNotDisturb, x.State);
            Assert.IsTrue(x.IsCyterenClient);

            vcardUpdate.setMode(Presence.Mode.xa);
            vcardUpdate.from(JidCreate.fullFrom("42@pbx.com/Cyteren UCC Client Mac something"));
            Assert.IsTrue(RosterPresence.TryConvertPresence(vcardUpdate.build(), out x));
            Assert.IsNotNull(x);
            Assert.AreEqual(XmppPresenceState.ExtendedAway, x.State);
            Assert.IsTrue(x.IsCyterenClient);

            // Mode is still xa from the block above; these two blocks check only the client flag.
            vcardUpdate.from(JidCreate.fullFrom("42@pbx.com/Cyteren iOS Client something"));
            Assert.IsTrue(RosterPresence.TryConvertPresence(vcardUpdate.build(), out x));
            Assert.IsNotNull(x);
            Assert.IsTrue(x.IsCyterenClient);

            vcardUpdate.from(JidCreate.fullFrom("42@pbx.com/CyterenAndroid Client"));
            Assert.IsTrue(RosterPresence.TryConvertPresence(vcardUpdate.build(), out x));
            Assert.IsNotNull(x);
            Assert.IsTrue(x.IsCyterenClient);

            // The unavailable builder now gets the same priority, status and a recognised client
            // resource; the converted result keeps all three.
            converted.setPriority(42);
            converted.setStatus("test");
            converted.from(JidCreate.fullFrom("42@pbx.com/CYTEREN UCC something"));

            Assert.IsTrue(RosterPresence.TryConvertPresence(converted.build(), out x));
            Assert.IsNotNull(x);
            Assert.AreEqual(42, x.Priority);
            Assert.AreEqual(Domain.Models.Events.XmppPresenceState.Unavailable, x.State);
            Assert.AreEqual("test", x.Message);
            Assert.AreEqual("42@pbx.com/CYTEREN UCC something", x.Jid.toString());
            Assert.IsTrue(x.IsCyterenClient);

            // For an unavailable stanza the type decides the state: setting mode dnd still yields
            // Unavailable, not DoNotDisturb.
            converted.setMode(Presence.Mode.dnd);
            Assert.IsTrue(RosterPresence.TryConvertPresence(converted.build(), out x));
            Assert.IsNotNull(x);
            Assert.AreEqual(XmppPresenceState.Unavailable, x.State);
        }
    }
}
