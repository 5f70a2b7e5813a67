/*
 * Maps the call group's UCI values onto the newer layer's types: direction comes from IsOutbound,
 * state from ToOneHubCallState, and there are flags for group calls and voicemail calls. The
 * change streams combine the group's own UCI streams with those of whichever participant is
 * primary at the moment, and switch to the new one when the primary participant changes.
 * CallParticipants binds to the group's participant source list on its first read.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using Splat;

namespace CYTEREN.Domain.Services.Call.Phone.Models
{
    /// <summary>The call group as the newer layer names it: its UCI values in the newer layer's terms.</summary>
    public partial class CallGroup
    {
        /// <summary>
        /// Stays null until the first read of CallParticipants creates and binds it.
        /// </summary>
        private ObservableCollectionExtended<CallParticipant> _callParticipants;

        public OneHubCallDirection CallDirection => IsOutbound ? OneHubCallDirection.Outgoing : OneHubCallDirection.Inbound;

        public OneHubCallState CallState => this.ToOneHubCallState();

        /// <summary>
        /// Recomputes the state when the group's UCI state or admin flag changes, or when the
        /// current primary participant's state or forward type changes. Switch drops the streams of
        /// a previous primary participant. DistinctUntilChanged stops equal states from being
        /// emitted twice in a row.
        /// </summary>
        public IObservable<OneHubCallState> CallStateChanged => Observable.Merge(UciCallStateChanged.Select(_ => Unit.Default),
                IsConferenceAdminChanged.Select(_ => Unit.Default),
                PrimaryCallParticipantChanged.Select(participant => participant.CallStateChanged.Select(_ => Unit.Default)
                    .Merge(participant.UciForwardTypeChanged.Select(_ => Unit.Default))).Switch())
            .Select(_ => CallState).DistinctUntilChanged();

        public bool IsOwnConferenceAdmin => IsConferenceAdmin;

        /// <summary>An incoming call to the number of one of the own user's groups.</summary>
        public bool IsGroupCall => !IsOutbound && PrimaryCallParticipant is { } participant &&
                                   (Locator.Current.GetService<IUciGroupService>()?.GetCachedGroupSettings()
                                       .Any(group => group.PhoneNumbers?.Contains(participant.OwnNumber) == true) ?? false);

        /// <summary>
        /// Both voicemail states, main and linked, count as a voicemail call.
        /// </summary>
        public bool IsVoicemailCall => UciCallState is Domain.Models.Calls.UciCallState.CallStateVoicemailMain or Domain.Models.Calls.UciCallState.CallStateVoicemailLinked;

        /// <summary>The participants, kept up to date with the group.</summary>
        public ObservableCollection<CallParticipant> CallParticipants
        {
            get
            {
                // The binding subscription is made only once, so later reads return the same
                // collection, which the source list keeps in step.
                if (_callParticipants == null)
                {
                    _callParticipants = new ObservableCollectionExtended<CallParticipant>();
                    _callParticipantSourceList.Connect().Bind(_callParticipants).Subscribe();
                }

                return _callParticipants;
            }
        }

        /// <summary>
        /// Follows only the current primary participant, and emits false while there is none.
        /// </summary>
        public IObservable<bool> IsMutePossibleChanged => PrimaryCallParticipantChanged
            .Select(callParticipant => callParticipant?.IsMutePossibleChanged ?? Observable.Return(false)).Switch();

        public IObservable<bool> IsMutedChanged => PrimaryCallParticipantChanged
            .Select(callParticipant => callParticipant?.IsMutedChanged ?? Observable.Return(false)).Switch();
    }
}
