/*
 * Wraps a Smack multi-user chat room as a chat session. The constructor registers this instance as
 * the room's message, participant-status and subject listener, and Dispose removes those listeners
 * and leaves the room. Smack callbacks are not handled inline. Each one is wrapped in a Task and
 * passed to the base class's Enqueue, and that work then updates Subject or records history
 * through AddReceivedChatMessage and AddSentChatMessage. A sender is identified from the occupant
 * nickname first, then from the room's occupant data and the roster. Sending, inviting and
 * changing the subject run on the thread pool and log their errors.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using CYTEREN.Domain.Models.Chat;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Utils;
using CYTEREN.Localization;
using Encoding = System.Text.Encoding;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.muc;
using org.jxmpp.jid;
using System.Linq;
using org.jxmpp.jid.parts;
using org.jxmpp.jid.impl;
using org.jivesoftware.smack;

namespace CYTEREN.Domain.Services.Chat;

/// <summary>
/// The class implements the three Smack listener interfaces itself, so this same instance is the
/// callback target that the constructor adds and Dispose removes.
/// </summary>
public class MultiUserChatSession : BaseChatSession, MessageListener, ParticipantStatusListener, SubjectUpdatedListener, IDisposable
{
    #region Properties
    private readonly Logger _logger;
    private readonly MultiUserChat  _multiUserChat;
    public bool IsPersistentMultiUserChat { get; }
    public bool IsOwnMultiUserChat { get; }
    public EntityBareJid RoomBareJid { get; }

    #endregion

    #region Constructors

    /// <summary>
    /// The base gets the room address as the peer, no underlying chat session, and a true flag
    /// where the peer-to-peer session passes false. Listeners are added last, so any callback that
    /// arrives sees every field already set.
    /// </summary>
    internal MultiUserChatSession(ChatService chatService, BareJid ownJabberId, EntityBareJid peerJabberId, string peerName, MultiUserChat multiUserChat, bool isOwnMultiUserChat, bool isPersistentMultiUserChat, string subject) :
        base(chatService, ownJabberId, peerJabberId, peerName, null, true)
    {
        _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass(chatService.AgentName);
        _multiUserChat = multiUserChat;
        IsPersistentMultiUserChat = isPersistentMultiUserChat;
        IsOwnMultiUserChat = isOwnMultiUserChat;
        RoomBareJid = multiUserChat.getRoom();
        // Subject is only overwritten by a non-empty value; for null or empty input it keeps
        // whatever the base class holds.
        if (!string.IsNullOrEmpty(subject))
        {
            Subject = subject;
        }
        _multiUserChat.addMessageListener(this);
        _multiUserChat.addParticipantStatusListener(this);
        _multiUserChat.addSubjectUpdatedListener(this);
    }
    #endregion

    #region ParticipantStatusListener Members

    public void adminGranted(EntityFullJid str)
    {
    }

    public void adminRevoked(EntityFullJid str)
    {
    }

    public void banned(EntityFullJid participant, Jid actor, string reason)
    {
    }

    /// <summary>
    /// For temporary rooms, this builds Subject as a comma-separated list of the joiners' roster
    /// display names; persistent rooms keep the subject they already have. Example: with Subject
    /// "Anna", Ben joining gives "Anna, Ben".
    /// </summary>
    public void joined(EntityFullJid jabberIdJoined)
    {
        Enqueue(() => Task.Run(() =>
        {
            _logger.Trace($"Multi user chat joined: {jabberIdJoined}");
        if(IsPersistentMultiUserChat)
        {
            return;
        }
        try
        {

            var  occupant = _multiUserChat.getOccupant(jabberIdJoined);
            var displayName = ChatService.GetDisplayNameForJabberIdFromRoster(occupant.getJid().asBareJid());

            // Joiners with no roster display name leave Subject unchanged.
            if(string.IsNullOrEmpty(displayName))
            {
                return;
            }

            if(string.IsNullOrEmpty(Subject))
            {
                Subject = displayName;
            }
            else
            {
                // This is a plain substring test on the whole Subject text, so a name that already
                // appears anywhere in it is not appended again.
                if(Subject.Contains(displayName))
                {
                    return;
                }
                Subject += ", " + displayName;
            }
        }
        catch(Exception exception)
        {
            _logger.Error(exception);

        }
        }));
    }

    public void parted(EntityFullJid participant)
    {
    }

    public void kicked(EntityFullJid participant, Jid actor, string reason)
    {
    }

    public void left(EntityFullJid participant)
    {
    }

    public void membershipGranted(EntityFullJid str)
    {
    }

    public void membershipRevoked(EntityFullJid str)
    {
    }

    public void moderatorGranted(EntityFullJid str)
    {
    }

    public void moderatorRevoked(EntityFullJid str)
    {
    }

    public void nicknameChanged(EntityFullJid str1, Resourcepart str2)
    {
    }

    public void ownershipGranted(EntityFullJid str)
    {
    }

    public void ownershipRevoked(EntityFullJid str)
    {
    }

    public void voiceGranted(EntityFullJid str)
    {
    }

    public void voiceRevoked(EntityFullJid str)
    {
    }

    #endregion

    #region SubjectUpdatedListener Members

    /// <summary>
    /// Replaces Subject with whatever the room reports, null included. It goes through the same
    /// Enqueue as joined, which also writes Subject.
    /// </summary>
    public void subjectUpdated(string newSubject, EntityFullJid b)
    {
        Enqueue(() => Task.Run(() =>
        {
            _logger.Trace(newSubject ?? "");
            Subject = newSubject;
        }));
    }

    #endregion

    #region MessageListener Members

    /// <summary>
    /// Handles every groupchat message the room delivers, including history replayed on join and
    /// echoes of this user's own messages.
    /// </summary>
    public void processMessage(Message message)
    {
        Enqueue(() => Task.Run(() =>
        {

        try
        {
            ChatService.LogPacket(false, message, "UccChatSession.processPacket");
            var messageError = message.getError();
            // An error stanza is only traced here; if it also carries a body, it is still
            // processed below.
            if(messageError != null)
            {
                _logger.Trace($"Received chat error: {messageError.getCondition()}");
            }

            var messageBody = message.getBody();

            // check if packet is just for "network is alive check"
            if(String.IsNullOrEmpty(messageBody))
            {
                return;
            }

            var jabberIdSender = message.getFrom();
            _logger.Trace($"ReceivedPacket {jabberIdSender}");

            // All three out values come back at their defaults (null, empty, false) if resolution
            // throws, and the message is still recorded with them.
            GetJabberIdAndDisplayNameForChatRoomParticipant(jabberIdSender, out var realJabberId, out var displayName, out bool isSelf);

            // The local time is the default timestamp. A delay extension whose date is not
            // DateTime.MinValue replaces it and marks the message as delayed history.
            var timestamp = DateTime.Now;
            var isDelayed = false;
            if(message.getExtension("jabber:x:delay") is DelayExtension delayExtension)
            {
                var delayDate = delayExtension.GetDate();
                if(delayDate != DateTime.MinValue)
                {
                    isDelayed = true;
                    timestamp = delayDate;
                }
            }

            // SendChatMessageAsync already records live sends, so a live echo of the user's own
            // message would duplicate it. Only delayed copies, which arrive as room history, are
            // added as sent.
            if(isSelf)
            {
                if(isDelayed)
                {
                    AddSentChatMessage(message.getStanzaId(), messageBody, timestamp);
                }
            }
            else
            {
                // This flag is true whenever a delay extension is present, even one whose date was
                // MinValue, which differs from isDelayed above.
                var hasDelayExtension = message.getExtension("jabber:x:delay") != null;
                AddReceivedChatMessage(realJabberId, message.getStanzaId(), messageBody, timestamp, displayName, hasDelayExtension);
            }
        }
        catch(Exception exception)
        {
            _logger.Error(exception);
        }
        }));
    }

    /// <summary>
    /// Resolves a sender from the resource part of the occupant JID, which is the room nickname, in
    /// this order: the own nickname means self; a nickname that encodes both a display name and a
    /// real JID supplies both; otherwise the room occupant's real JID supplies the identity, named
    /// by its roster display name or its JID text; failing that, the nickname itself is used.
    /// </summary>
    private void GetJabberIdAndDisplayNameForChatRoomParticipant(Jid jabberIdSender, out BareJid realBareJid, out string displayName, out bool isSelf)
    {
        realBareJid = null;
        displayName = string.Empty;
        isSelf = false;

        try
        {
            var resource= jabberIdSender.toString().GetResourceFromJabberId();

            if(resource == ChatService.MultiUserChatNickName)
            {
                realBareJid = ChatService.OwnBareJid;
                displayName = ChatService.DisplayName;
                isSelf = true;
                return;
            }
            displayName = resource.GetDisplayNameFromChatRoomNickName();
            var jid = resource.GetRealJabberIdFromChatRoomNickName();

            if(!string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(jid))
            {
                // bareFromOrNull yields null rather than throwing when the decoded JID text cannot
                // be parsed.
                realBareJid = JidCreate.bareFromOrNull(jid);
            }
            else
            {
                var occupant = _multiUserChat.getOccupant(jabberIdSender.asEntityFullJidIfPossible());
                if(occupant != null)
                {
                    realBareJid = occupant.getJid().asBareJid();
                    displayName = ChatService.GetDisplayNameForJabberIdFromRoster(realBareJid);
                    if(string.IsNullOrEmpty(displayName))
                    {
                        displayName = realBareJid.toString();
                    }
                }
                else
                {
                    // displayName here is whatever was decoded from the nickname; the raw nickname
                    // is used only when that decoded name is empty.
                    if(string.IsNullOrEmpty(displayName))
                    {
                        displayName = resource;
                    }
                }
            }
        }
        catch(Exception exception)
        {
            _logger.Error(exception);
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Returns roster entries for the room's other occupants. It skips this user, occupants whose
    /// real JID the room does not expose, and occupants who are not in the roster. If there is no
    /// room, the result is an empty list.
    /// </summary>
    public async Task<List<ChatParticipant>> GetMultiUserChatParticipantsAsync()
    {
        _logger.Trace("");

        var result = new List<ChatParticipant>();
        if(_multiUserChat == null)
        {
            return result;
        }

        await Task.Run(() =>
        {
            try
            {
                var occupants = _multiUserChat.getOccupants();
                var occupantsIterator = occupants.iterator();

                while(occupantsIterator.hasNext())
                {
                    // Errors for a single occupant are swallowed so that one bad entry does not
                    // drop the rest of the list.
                    try
                    {
                        var occupantJid = (EntityFullJid) occupantsIterator.next();
                        var occupant = _multiUserChat.getOccupant(occupantJid);
                        if(occupant==null)
                        {
                            continue;
                        }
                        var bareJabberId = occupant.getJid().asBareJid();
                        if(bareJabberId.HasEqualValue(ChatService.OwnBareJid))
                        {
                            continue;
                        }
                        var re = ChatService.RosterController.GetRosterEntryForJabberId(bareJabberId);
                        if(re == null)
                        {
                            continue;
                        }
                        result.Add(new ChatParticipant(re.BareJid, re.DisplayName));
                    }
                    catch(Exception)
                    {
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.Error(ex);
            }
        });

        return result;
    }

    /// <summary>
    /// The invitation carries a localized join message. A jabberId that does not parse as an entity
    /// bare JID ends in the logged error instead of an exception.
    /// </summary>
    public async Task InviteToMultiUserChatSessionAsync(string jabberId)
    {
        await Task.Run(() =>
                           {
                               if(_multiUserChat == null)
                               {
                                   return;
                               }

                               try
                               {
                                   _logger.Info("Invite " + jabberId + " to multi user chat.");
                                   _multiUserChat.invite(JidCreate.entityBareFrom(jabberId), LocalizationResource.ChatJoinChatRoomMessage);
                               }
                               catch(Exception ex)
                               {
                                   _logger.Error(ex, "Could not send invitation to multi user chat.");
                               }
                           });
    }

    /// <summary>
    /// Returns 0 on success, and also when there is no room; returns 503 when building or sending
    /// throws.
    /// </summary>
    public override async Task<int> SendChatMessageAsync(string messageText, string threadId)
    {
        int errorCode = 0;

        await Task.Run(() =>
        {
            try
            {
                _logger.Trace("Send multi user chat message to " + PeerJabberId);

                if (_multiUserChat == null)
                {
                    return;
                }

                var messageBuilder = StanzaBuilder.buildMessage(ChatService.StanzaIdSource.getNewStanzaId()).ofType(Message.Type.groupchat).setBody(messageText);
                if (!string.IsNullOrEmpty(threadId))
                {
                    messageBuilder.setThread(threadId);
                }
                TrackingUtils.TrackEvent(TrackedEvent.ChatMessageSent, "chatType", "muc");

                // This built copy only feeds LogPacket; the builder itself is what is sent, and
                // the history entry uses the stanza ID of the message that sendMessage returns.
                var message = messageBuilder.build();
                ChatService.LogPacket(true, message, "UccChatSession.SendMultiUserChatMessageInternal");

                var mv = _multiUserChat.sendMessage(messageBuilder);
                AddSentChatMessage(mv.getStanzaId(), messageText, DateTime.Now);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Could not sent multi user chat message");
                errorCode = 503;
            }
        });

        return errorCode;
    }

    /// <summary>
    /// Appends the roster display names of the given JIDs to the current Subject and asks the room
    /// to change to the result. Example: Subject "Anna" with JIDs for Ben and Cara sends "Anna,
    /// Ben, Cara". Subject itself changes only when the room reports back through subjectUpdated.
    /// </summary>
    public async Task UpdateTemporaryMultiUserChatSubject(IEnumerable<string> jabberIds)
    {
        await Task.Run(() =>
        {
            var newSubject = Subject;

            foreach (var displayName in jabberIds.Select(j => ChatService.GetDisplayNameForJabberIdFromRoster(j)))
            {
                newSubject = String.IsNullOrEmpty(newSubject) ? displayName : String.Join(", ", newSubject,
                                 displayName);
            }
            _multiUserChat.changeSubject(newSubject);
        });
    }

    #endregion

    /// <summary>
    /// Asks the room service to destroy the room with reason "bye", giving the own JID as the
    /// alternate address. Does nothing when there is no room.
    /// </summary>
    public void Destroy()
    {
        _multiUserChat?.destroy("bye", ChatService.OwnBareJid.asEntityBareJidIfPossible());
    }

    /// <summary>
    /// Listeners are removed before any other check. The room is left only while it is still joined
    /// and the user is logged in. base.Dispose runs in the finally block on every path.
    /// </summary>
    public void Dispose()
    {
        try
        {
            if (_multiUserChat == null)
            {
                return;
            }

            _multiUserChat.removeMessageListener(this);
            _multiUserChat.removeParticipantStatusListener(this);
            _multiUserChat.removeSubjectUpdatedListener(this);


            if (!_multiUserChat.isJoined())
            {
                return;
            }

            if (!ChatService.IsLoggedIn)
            {
                return;
            }

            _multiUserChat.leave();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
        finally
        {
            base.Dispose();
        }
    }
}
