// Stand-in for the PBX: the redirects of a called user, carried out as its state asks when a call comes to it. "Always"
// takes every call, "busy" the calls while the user already has one, "no answer" a call its phone rang for the
// redirect's delay without being answered. A redirect sends the call to a number (a user, a queue or an outside number
// as if dialled) or to a mailbox, where the caller leaves a voicemail as long as it stays there (until the mailbox's leg
// ends, PbxState.End). A call is redirected once by each user.
using System;
using System.Linq;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;

namespace PbxStandIn
{
    public partial class PbxState
    {
        /// <summary>How long a phone rings unanswered before a no-answer redirect that names no delay takes the call: a few set-up times.</summary>
        internal static readonly TimeSpan NoAnswerRedirectTime = CallSetUpTime * 4;

        /// <summary>Carries out the target's redirect that takes the call now (always, or busy while it has a call); true when one did.</summary>
        internal bool Redirect(Leg callerLeg, PbxUser target)
        {
            var redirect = ActiveRedirect(target, RedirectSettingType.ALWAYS, callerLeg)
                ?? (target != null && LegsOf(target).Any() ? ActiveRedirect(target, RedirectSettingType.BUSY, callerLeg) : null);
            if (redirect == null)
            {
                return false;
            }

            RedirectTo(callerLeg, target, redirect);
            return true;
        }

        /// <summary>The ringing leg's owner redirects the call when its phone rang for the no-answer redirect's delay unanswered.</summary>
        internal void RedirectWhenUnanswered(Leg callerLeg, Leg ringing)
        {
            var redirect = ActiveRedirect(ringing.Owner, RedirectSettingType.NO_ANSWER, callerLeg);
            if (redirect == null)
            {
                return;
            }

            After(redirect.getTimeout() > 0 ? TimeSpan.FromSeconds(redirect.getTimeout()) : NoAnswerRedirectTime, () =>
            {
                var current = ActiveRedirect(ringing.Owner, RedirectSettingType.NO_ANSWER, callerLeg);
                if (current == null || !Legs.Contains(callerLeg) || callerLeg.Peer != ringing || ringing.Call.getState() != CallState.RINGING)
                {
                    return;
                }

                callerLeg.Peer = ringing.Peer = null;
                End(ringing);
                RedirectTo(callerLeg, ringing.Owner, current);
            });
        }

        /// <summary>The caller talks to the owner's mailbox and leaves a voicemail; the owner sees that call and can take it over.</summary>
        internal void LinkToMailbox(Leg callerLeg, PbxUser owner)
        {
            var box = NewLeg(owner, false, callerLeg.Owner, owner.Data.Number, owner);
            (box.Peer, callerLeg.Peer) = (callerLeg, box);
            SetState(callerLeg, CallState.CONNECTED);
            SetState(box, CallState.VOICEMAIL_LINKED);
        }

        /// <summary>A voicemail of the caller in the owner's mailbox, as long as the caller spoke since it started.</summary>
        internal void AddVoicemail(PbxUser owner, PbxUser caller, DateTime started)
        {
            var entry = new VoicemailListEntry();
            entry.setId(NextId("vm"));
            entry.setCdrId(entry.getId());
            entry.setMailboxId(owner.Mailbox.getId());
            entry.setMailboxName(owner.Mailbox.getName());
            entry.setFolder(VoicemailFolder.INBOX);
            entry.setCallerNumber(caller.Data.Number);
            entry.setCalledNumber(owner.Data.Number);
            entry.setCallDescription(caller.Data.Name);
            entry.setCallerJabberId(caller.JabberId);
            entry.setCallPartnerAccountId(caller.AccountId.ToString());
            entry.setStartTime(Millis(started));
            entry.setDuration((int)Math.Round((DateTime.UtcNow - started).TotalSeconds));
            owner.Voicemails.Add(entry);
            Raise<UciVoicemailListEvents>(owner, nameof(UciVoicemailListEvents.newVoicemailListEntry), entry);
            RaiseMessageWaiting(owner);
        }

        internal void RaiseMessageWaiting(PbxUser user)
        {
            var info = new MessageWaitingIndicationInfo();
            var count = user.Voicemails.Count(v => v.getFolder() == VoicemailFolder.INBOX);
            info.setMessageWatingIndication(count > 0 ? "true" : "false");
            info.setNewMessagesCount(count.ToString());
            info.setVoiceMailBoxId(user.Mailbox.getId());
            info.setVoiceMailBoxName(user.Mailbox.getName());
            Raise<UciCallEvents>(user, nameof(UciCallEvents.newMessageWaitingIndicationEvent), info);
        }

        /// <summary>The user's switched-on redirect of the kind with a target, unless the user redirected this call already.</summary>
        private static RedirectSetting ActiveRedirect(PbxUser user, RedirectSettingType type, Leg callerLeg) =>
            user == null || callerLeg.RedirectedBy.Contains(user) ? null : user.Redirects.FirstOrDefault(r => r.getType() == type && r.isEnabled()
                && (r.getDestinationType() == RedirectSettingDestinationType.MAILBOX || !string.IsNullOrWhiteSpace(r.getDestination())));

        private void RedirectTo(Leg callerLeg, PbxUser user, RedirectSetting redirect)
        {
            callerLeg.RedirectedBy.Add(user);
            callerLeg.Call.setForwardType(ForwardType.CALL_FORWARD_UNCONDITIONAL);
            callerLeg.Call.setForwarderCallerIdNumber(user.Data.Number);
            callerLeg.Call.setForwarderCallerIdName(user.Data.Name);
            if (redirect.getDestinationType() == RedirectSettingDestinationType.MAILBOX)
            {
                LinkToMailbox(callerLeg, Users.FirstOrDefault(u => u.Mailbox.getId() == redirect.getDestination()) ?? user);
                return;
            }

            var destination = UserByNumber(redirect.getDestination());
            if (destination == null)
            {
                callerLeg.Call.setCalledNumber(redirect.getDestination());
            }

            Ring(callerLeg, destination);
        }
    }
}
