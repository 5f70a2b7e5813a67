/*
 * Defines the inquiry entry of a call's action list. It owns an InquiryActionMenuViewModel built
 * for the same call group and exposes it as MenuViewModel; its own Command is the one returned by
 * CreateEmptyCommand. The base class asks DetermineVisibility whether to show it, and the entry
 * disposes both the menu view model and its command.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Call;
using CYTEREN.Domain.Services.Call.Models;
using CYTEREN.Domain.Services.Call.Phone;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Favorite;
using CYTEREN.Domain.Services.Favorite.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Models;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using static CYTEREN.UI.Helper.CommandUtils;
using CYTEREN.UI.Models.Proxies;

namespace CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Inquiry
{
    public class InquiryActionViewModel : CallActionViewModel, ISelectableAction
    {
        private bool _disposed;

        /// <summary>
        /// The menu view model is created once per action and shares the call group proxy passed to
        /// the base class.
        /// </summary>
        public InquiryActionViewModel(CallGroupProxy callGroupProxy)
            : base(callGroupProxy)
        {
            MenuViewModel = new InquiryActionMenuViewModel(callGroupProxy);
            Command = CreateEmptyCommand();
        }

        public override int Index => 1;

        public DisposableReactiveObject MenuViewModel { get; }

        public override ReactiveCommand<Unit, Unit> Command { get; }

        /// <summary>
        /// Shown only while the call is Dialing and the participant offers no door opening; for
        /// example, a Dialing call with IsOpenDoorPossible true stays hidden.
        /// </summary>
        protected override bool DetermineVisibility(OneHubCallState callState, CallParticipantProxy callParticipantProxy)
        {
            return callState == OneHubCallState.Dialing && !callParticipantProxy.IsOpenDoorPossible;
        }

        /// <summary>
        /// _disposed limits disposal of the menu view model and the command to the first call;
        /// base.Dispose runs on each call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    MenuViewModel?.Dispose();
                    Command?.Dispose();
                }
                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
