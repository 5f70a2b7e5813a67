/*
 * Fans call state from the telephony side out to every enabled headset backend, and funnels button
 * presses from those backends back into one HeadsetAction event. SetSupportedHeadsets creates or
 * tears down one wrapper per vendor SDK plus a list of HID handsets, and each wrapper field stays
 * null while its backend is off. SetIdle, SetRinging and SetConnected record the state and call
 * id, then HandleHeadsetDevices pushes that state to each backend that reports a connected device.
 * Button events from any backend reach the private handlers in the event region, which tag them
 * with the stored call id before raising HeadsetAction. The DND flag is kept separately and is
 * sent to devices only while the state is idle.
 */
using NLog;
using SolvaRia.Headsets.Headsets.HidWrapper;
using SolvaRia.Headsets.Interfaces;
using SolvaRia.Utils.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvaRia.Headsets.Headsets
{
    public class HeadsetWrapper : IHeadsets
    {
        /// <summary>
        /// Each vendor wrapper is null while its backend is disabled or failed to construct, and
        /// every method that uses one checks for null first.
        /// </summary>
        private JabraDeviceServiceWrapper _jabraDeviceServiceWrapper;
        private YealinkDeviceServiceWrapper _yealinkDeviceServiceWrapper;
        private EposHeadsetWrapper _eposHeadsetWrapper;
        private PolyHeadsetWrapper _polyHeadsetWrapper;

        /// <summary>
        /// HID handsets found by the last scan. Teardown replaces this with a new empty list rather
        /// than null, so loops over it need no null check.
        /// </summary>
        private List<HidWrapper.Devices.HidDevice> _cachedHandsetDevices = new List<HidWrapper.Devices.HidDevice>();

        /// <summary>
        /// Last state set through SetAudioState. SetDnD reads it to decide whether a DND change can
        /// be pushed right away.
        /// </summary>
        private HeadsetAudioState _headsetAudioState;
        /// <summary>
        /// Call id attached to answer, end, reject and DTMF events. It starts at -1 and becomes 0
        /// after SetIdle, because 0 is SetAudioState's default.
        /// </summary>
        private int _pjCallId = -1;
        /// <summary>
        /// Last flag from SetDnD. It is passed along on every state push, so an idle push always
        /// carries the current DND value.
        /// </summary>
        private bool _isTelephonyOrXmppDnd;
        private readonly string _applicationName;
        private readonly string _softPhoneNameEpos;

        /// <summary>
        /// Raised with an action, a call id (-1 for dialing a new number or redial) and digits
        /// (empty unless dialing or DTMF).
        /// </summary>
        public event IHeadsets.HeadsetActionHandler HeadsetAction;

        private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

        #region Public Methods

        /// <summary>
        /// A null supportedHeadsets falls back to a new default SupportedHeadsets, whose flags
        /// decide which backends start right away.
        /// </summary>
        public HeadsetWrapper(string applicationName, string softPhoneNameEpos, SupportedHeadsets supportedHeadsets = null)
        {
            _applicationName = applicationName;
            _softPhoneNameEpos = softPhoneNameEpos;
            SetSupportedHeadsets(supportedHeadsets ?? new SupportedHeadsets());
        }

        /// <summary>
        /// Can be called again at any time. Each flag starts its backend if it is off or stops it
        /// if it is on, and the SDK Initialize methods return early when the wrapper already
        /// exists, so repeated calls add no duplicate handlers. A backend started here gets no call
        /// state until the next state or DND call.
        /// </summary>
        public void SetSupportedHeadsets(SupportedHeadsets supportedHeadsets)
        {
            if (supportedHeadsets.EnableJabra)
                InitializeJabraSdk(_applicationName);
            else
                UnInitializeJabraSdk();

            if (supportedHeadsets.EnableYealink)
                InitializeYealinkSdk(_applicationName);
            else
                UnInitializeYealinkSdk();

            if (supportedHeadsets.EnablePoly)
                InitializePolySdk(_applicationName);
            else
                UnInitializePolySdk();

            if (supportedHeadsets.EnableEpos)
                InitializeEposSdk(_softPhoneNameEpos);
            else
                UnInitializeEposSdk();

            // Unlike the SDK backends, enabling HID handsets rescans on every call, because
            // InitializeHidDevices first tears down the cached list.
            if (supportedHeadsets.EnableGigaset)
                InitializeHidDevices();
            else
                UnInitializeHidDevices();
        }

        /// <summary>
        /// Concatenates devices in a fixed order: Epos, Jabra, Poly, Yealink, then HID handsets.
        /// Disabled backends add nothing.
        /// </summary>
        public IEnumerable<ConnectedHeadset> GetConnectedHeadsets()
        {
            var result = new List<ConnectedHeadset>();

            if (_eposHeadsetWrapper != null)
                result.AddRange(_eposHeadsetWrapper.GetConnectedHeadsets());

            if (_jabraDeviceServiceWrapper != null)
                result.AddRange(_jabraDeviceServiceWrapper.GetConnectedHeadsets());

            if (_polyHeadsetWrapper != null)
                result.AddRange(_polyHeadsetWrapper.GetConnectedHeadsets());

            if (_yealinkDeviceServiceWrapper != null)
                result.AddRange(_yealinkDeviceServiceWrapper.GetConnectedHeadsets());

            result.AddRange(GetConnectedHandsets());

            return result;
        }

        public void SetDnD(bool isDnD)
        {
            // An unchanged flag is ignored, so repeated calls neither log nor touch devices.
            if (_isTelephonyOrXmppDnd == isDnD)
                return;
            _isTelephonyOrXmppDnd = isDnD;
            Logger.Info($"New DND state: {_isTelephonyOrXmppDnd}");
            // While the state is ringing or connected, the new flag is only stored. It reaches the
            // devices with the next SetAudioState, which passes the stored flag. Example:
            // SetDnD(true) during a call stores true, and the following SetIdle pushes idle with
            // isDnd true.
            if (_headsetAudioState != HeadsetAudioState.Idle)
                return;
            // Empty number and name are passed because only the idle branches run here.
            HandleHeadsetDevices(_headsetAudioState, string.Empty, string.Empty, _isTelephonyOrXmppDnd);
        }

        public void SetIdle()
        {
            SetAudioState(HeadsetAudioState.Idle);
        }

        public void SetRinging(int pjCallId, string number = "", string name = "")
        {
            SetAudioState(HeadsetAudioState.Ringing, pjCallId, number, name);
        }

        public void SetConnected(int pjCallId, string number = "", string name = "")
        {
            SetAudioState(HeadsetAudioState.Connected, pjCallId, number, name);
        }

        /// <summary>
        /// Stores the call id and state before pushing, so button presses that arrive afterwards
        /// report this call id. Every call is pushed, even one that repeats the current state.
        /// </summary>
        private void SetAudioState(HeadsetAudioState headsetAudioState, int pjCallId = 0, string number = "", string name = "")
        {
            Logger.Info($"{headsetAudioState}");
            _pjCallId = pjCallId;
            _headsetAudioState = headsetAudioState;
            HandleHeadsetDevices(headsetAudioState, number, name, _isTelephonyOrXmppDnd);
        }

        /// <summary>
        /// Rescans and reattaches handsets whatever the last EnableGigaset setting was.
        /// </summary>
        public void RefreshHidDevices()
        {
            UnInitializeHidDevices();
            InitializeHidDevices();
        }

        /// <summary>
        /// Each teardown nulls its field or empties its list, so a second Dispose finds nothing
        /// left to release.
        /// </summary>
        public void Dispose()
        {
            UnInitializeJabraSdk();
            UnInitializeYealinkSdk();
            UnInitializeEposSdk();
            UnInitializePolySdk();
            UnInitializeHidDevices();
        }

        #endregion

        #region Private Methodes

        #region Handle Devices

        /// <summary>
        /// Pushes one state to every backend in turn. Each handler returns early when its wrapper
        /// is null or reports no connected device. Only the Yealink and Poly handlers receive the
        /// caller number and name, and only the Yealink handler uses the DND flag.
        /// </summary>
        private void HandleHeadsetDevices(HeadsetAudioState headsetAudioState, string number, string name, bool isDnd)
        {
            HandleJabraDevices(headsetAudioState);
            HandleYealinkDevices(headsetAudioState, number, name, isDnd);
            HandleSennheiserDevices(headsetAudioState);
            HandlePlantronicsDevices(headsetAudioState, number, name);
            HandleGigasetDevices(headsetAudioState);
        }

        private void HandleGigasetDevices(HeadsetAudioState headsetAudioState)
        {
            if (!_cachedHandsetDevices.Any())
                return;

            switch (headsetAudioState)
            {
                case HeadsetAudioState.Ringing:
                    foreach (var hidDevice in _cachedHandsetDevices)
                        hidDevice.SetRinger();
                    break;

                case HeadsetAudioState.Connected:
                    foreach (var hidDevice in _cachedHandsetDevices)
                        hidDevice.SetHookOff();
                    break;

                // Idle and any unlisted enum value put the handsets back on hook.
                case HeadsetAudioState.Idle:
                default:
                    foreach (var hidDevice in _cachedHandsetDevices)
                        hidDevice.SetHookOn();
                    break;

            }
        }

        private void HandleJabraDevices(HeadsetAudioState headsetAudioState)
        {
            if (_jabraDeviceServiceWrapper == null || !_jabraDeviceServiceWrapper.AnyDeviceConnected)
                return;

            // Hook and ringer are always set as a pair: ringing is on-hook with the ringer on,
            // connected is off-hook with the ringer off, and idle or any other value clears both.
            switch (headsetAudioState)
            {
                case HeadsetAudioState.Ringing:
                    _jabraDeviceServiceWrapper.SetHookState(false);
                    _jabraDeviceServiceWrapper.SetRinger(true);
                    break;

                case HeadsetAudioState.Connected:
                    _jabraDeviceServiceWrapper.SetHookState(true);
                    _jabraDeviceServiceWrapper.SetRinger(false);
                    break;

                case HeadsetAudioState.Idle:
                default:
                    _jabraDeviceServiceWrapper.SetHookState(false);
                    _jabraDeviceServiceWrapper.SetRinger(false);
                    break;
            }
        }

        private void HandleYealinkDevices(HeadsetAudioState headsetAudioState, string number, string name, bool isDndn)
        {
            if (_yealinkDeviceServiceWrapper == null || !_yealinkDeviceServiceWrapper.AnyDeviceConnected)
                return;

            switch (headsetAudioState)
            {
                case HeadsetAudioState.Ringing:
                    _yealinkDeviceServiceWrapper.SetHookState(false, number, name);
                    _yealinkDeviceServiceWrapper.SetRinger(true, number, name);
                    break;

                case HeadsetAudioState.Connected:
                    _yealinkDeviceServiceWrapper.SetHookState(true, number, name);
                    _yealinkDeviceServiceWrapper.SetRinger(false, number, name);
                    break;

                // Only this branch updates the busy light, so DND reaches these devices only in
                // the idle state. isDndn carries the stored DND flag.
                case HeadsetAudioState.Idle:
                default:
                    _yealinkDeviceServiceWrapper.SetHookState(false, number, name);
                    _yealinkDeviceServiceWrapper.SetRinger(false, number, name);
                    _yealinkDeviceServiceWrapper.SetHeadsetBusyLight(isDndn);
                    break;
            }
        }

        private void HandleSennheiserDevices(HeadsetAudioState headsetAudioState)
        {
            // This backend takes one call per state instead of separate hook and ringer settings,
            // and an unlisted state counts as inactive.
            if (_eposHeadsetWrapper == null || !_eposHeadsetWrapper.IsHeadsetConnected)
                return;

            switch (headsetAudioState)
            {
                case HeadsetAudioState.Ringing:
                    _eposHeadsetWrapper.SetHeadsetRinging();
                    break;

                case HeadsetAudioState.Connected:
                    _eposHeadsetWrapper.SetHeadsetConnected();
                    break;

                case HeadsetAudioState.Idle:
                default:
                    _eposHeadsetWrapper.SetHeadsetInactive();
                    break;
            }
        }

        /// <summary>
        /// Same mapping as the Epos handler, except that ringing and connected also pass the number
        /// and name.
        /// </summary>
        private void HandlePlantronicsDevices(HeadsetAudioState headsetAudioState, string number, string name)
        {
            if (_polyHeadsetWrapper == null || !_polyHeadsetWrapper.IsHeadsetConnected)
                return;

            switch (headsetAudioState)
            {
                case HeadsetAudioState.Ringing:
                    _polyHeadsetWrapper.SetHeadsetRinging(number, name);
                    break;

                case HeadsetAudioState.Connected:
                    _polyHeadsetWrapper.SetHeadsetConnected(number, name);
                    break;

                case HeadsetAudioState.Idle:
                default:
                    _polyHeadsetWrapper.SetHeadsetInactive();
                    break;
            }
        }

        #endregion
        #region Event Handler


        /// <summary>
        /// Reached by hook-off or accepted-call events from any backend. The call id is whatever
        /// SetAudioState stored last.
        /// </summary>
        private void OnAcceptCallPressed(object sender, EventArgs eventArgs)
        {
            Logger.Info("");
            HeadsetAction?.Invoke(Headsets.HeadsetAction.AnswerCall, _pjCallId, string.Empty);
        }

        private void OnEndCallPressed(object sender, EventArgs eventArgs)
        {
            Logger.Info("");
            HeadsetAction?.Invoke(Headsets.HeadsetAction.EndCall, _pjCallId, string.Empty);
        }

        private void OnRejectCallPressed(object sender, EventArgs eventArgs)
        {
            Logger.Info("");
            HeadsetAction?.Invoke(Headsets.HeadsetAction.RejectCall, _pjCallId, string.Empty);
        }

        /// <summary>
        /// Dialing a new number has no current call, so -1 is sent instead of the stored id. Null
        /// digits are logged as empty text but forwarded unchanged.
        /// </summary>
        private void OnPhoneNumberEntered(string digits)
        {
            Logger.Info(digits ?? "");
            HeadsetAction?.Invoke(Headsets.HeadsetAction.DialNumber, -1, digits);
        }

        /// <summary>
        /// DTMF belongs to the current call, so it carries the stored id. The digits are forwarded
        /// unchanged, even when null.
        /// </summary>
        private void OnDtmfEntered(string digits)
        {
            Logger.Info(digits ?? "");
            HeadsetAction?.Invoke(Headsets.HeadsetAction.DialDtmf, _pjCallId, digits);
        }

        /// <summary>
        /// Redial starts a new call, so -1 is sent in place of the stored id.
        /// </summary>
        private void OnRedialPressed(object sender, EventArgs eventArgs)
        {
            Logger.Info("");
            HeadsetAction?.Invoke(Headsets.HeadsetAction.Redial, -1, string.Empty);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the wrapper once and wires its six events, with hook off mapped to answer and
        /// hook on to end. A throw from the constructor leaves the field null, so a later
        /// SetSupportedHeadsets call tries again.
        /// </summary>
        private void InitializeJabraSdk(string applicationName)
        {
            try
            {
                if (_jabraDeviceServiceWrapper != null)
                    return;
                _jabraDeviceServiceWrapper = new JabraDeviceServiceWrapper(applicationName);
                _jabraDeviceServiceWrapper.HookOffPressed += OnAcceptCallPressed;
                _jabraDeviceServiceWrapper.HookOnPressed += OnEndCallPressed;
                _jabraDeviceServiceWrapper.RejectCallPressed += OnRejectCallPressed;
                _jabraDeviceServiceWrapper.DialPhoneNumber += OnPhoneNumberEntered;
                _jabraDeviceServiceWrapper.DialDtmf += OnDtmfEntered;
                _jabraDeviceServiceWrapper.RedialPressed += OnRedialPressed;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Handlers are detached before Dispose so nothing raised during teardown reaches
        /// HeadsetAction. The field is then nulled, so the Handle methods skip this backend and
        /// Initialize can rebuild it.
        /// </summary>
        private void UnInitializeJabraSdk()
        {
            try
            {
                if (_jabraDeviceServiceWrapper == null)
                    return;
                _jabraDeviceServiceWrapper.HookOffPressed -= OnAcceptCallPressed;
                _jabraDeviceServiceWrapper.HookOnPressed -= OnEndCallPressed;
                _jabraDeviceServiceWrapper.RejectCallPressed -= OnRejectCallPressed;
                _jabraDeviceServiceWrapper.DialPhoneNumber -= OnPhoneNumberEntered;
                _jabraDeviceServiceWrapper.DialDtmf -= OnDtmfEntered;
                _jabraDeviceServiceWrapper.RedialPressed -= OnRedialPressed;
                _jabraDeviceServiceWrapper.Dispose();
                _jabraDeviceServiceWrapper = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Same wiring as the Jabra backend, over the same six event names.
        /// </summary>
        private void InitializeYealinkSdk(string applicationName)
        {
            try
            {
                if (_yealinkDeviceServiceWrapper != null)
                    return;
                _yealinkDeviceServiceWrapper = new YealinkDeviceServiceWrapper(applicationName);
                _yealinkDeviceServiceWrapper.HookOffPressed += OnAcceptCallPressed;
                _yealinkDeviceServiceWrapper.HookOnPressed += OnEndCallPressed;
                _yealinkDeviceServiceWrapper.RejectCallPressed += OnRejectCallPressed;
                _yealinkDeviceServiceWrapper.DialPhoneNumber += OnPhoneNumberEntered;
                _yealinkDeviceServiceWrapper.DialDtmf += OnDtmfEntered;
                _yealinkDeviceServiceWrapper.RedialPressed += OnRedialPressed;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Mirrors the Jabra teardown: detach, dispose, then null the field.
        /// </summary>
        private void UnInitializeYealinkSdk()
        {
            try
            {
                if (_yealinkDeviceServiceWrapper == null)
                    return;
                _yealinkDeviceServiceWrapper.HookOffPressed -= OnAcceptCallPressed;
                _yealinkDeviceServiceWrapper.HookOnPressed -= OnEndCallPressed;
                _yealinkDeviceServiceWrapper.RejectCallPressed -= OnRejectCallPressed;
                _yealinkDeviceServiceWrapper.DialPhoneNumber -= OnPhoneNumberEntered;
                _yealinkDeviceServiceWrapper.DialDtmf -= OnDtmfEntered;
                _yealinkDeviceServiceWrapper.RedialPressed -= OnRedialPressed;
                _yealinkDeviceServiceWrapper.Dispose();
                _yealinkDeviceServiceWrapper = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// This backend raises only accept, reject and end. The handlers are attached before
        /// InitializeEposSdk starts the connection, so they are in place for its first events.
        /// </summary>
        private void InitializeEposSdk(string softPhoneNameEpos)
        {
            try
            {
                if (_eposHeadsetWrapper != null)
                    return;
                _eposHeadsetWrapper = new EposHeadsetWrapper(softPhoneNameEpos);
                _eposHeadsetWrapper.IncomingCallAccepted += OnAcceptCallPressed;
                _eposHeadsetWrapper.IncomingCallRejected += OnRejectCallPressed;
                _eposHeadsetWrapper.CallEnded += OnEndCallPressed;
                _eposHeadsetWrapper.InitializeEposSdk();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Closed with TerminateSdkConnection instead of Dispose, then nulled like the other
        /// backends.
        /// </summary>
        private void UnInitializeEposSdk()
        {
            try
            {
                if (_eposHeadsetWrapper == null)
                    return;
                _eposHeadsetWrapper.IncomingCallAccepted -= OnAcceptCallPressed;
                _eposHeadsetWrapper.IncomingCallRejected -= OnRejectCallPressed;
                _eposHeadsetWrapper.CallEnded -= OnEndCallPressed;
                _eposHeadsetWrapper.TerminateSdkConnection();
                _eposHeadsetWrapper = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// This backend reports accept, reject, end, number and DTMF, but no redial.
        /// </summary>
        private void InitializePolySdk(string applicationName)
        {
            try
            {
                if (_polyHeadsetWrapper != null)
                    return;

                _polyHeadsetWrapper = new PolyHeadsetWrapper(applicationName);

                if (_polyHeadsetWrapper == null)
                    return;

                _polyHeadsetWrapper.IncomingCallAccepted += OnAcceptCallPressed;
                _polyHeadsetWrapper.IncomingCallRejected += OnRejectCallPressed;
                _polyHeadsetWrapper.CallEnded += OnEndCallPressed;
                _polyHeadsetWrapper.DialPhoneNumber += OnPhoneNumberEntered;
                _polyHeadsetWrapper.DialDtmf += OnDtmfEntered;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void UnInitializePolySdk()
        {
            try
            {
                if (_polyHeadsetWrapper == null)
                    return;

                _polyHeadsetWrapper.IncomingCallAccepted -= OnAcceptCallPressed;
                _polyHeadsetWrapper.IncomingCallRejected -= OnRejectCallPressed;
                _polyHeadsetWrapper.CallEnded -= OnEndCallPressed;
                _polyHeadsetWrapper.DialPhoneNumber -= OnPhoneNumberEntered;
                _polyHeadsetWrapper.DialDtmf -= OnDtmfEntered;
                _polyHeadsetWrapper.Dispose();
                _polyHeadsetWrapper = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Starts from an empty list by tearing down the previous scan, so calling this twice does
        /// not double-subscribe handlers. Only accept, reject and hang-up are wired. Any exception
        /// is swallowed and leaves the list as it stood when the throw happened.
        /// </summary>
        private void InitializeHidDevices()
        {
            try
            {
                UnInitializeHidDevices();
                _cachedHandsetDevices = HidUtils.SearchSupportedHidDevices();
                foreach (var hidDevice in _cachedHandsetDevices)
                {
                    hidDevice.AcceptEventReceived += OnAcceptCallPressed;
                    hidDevice.RejectEventReceived += OnRejectCallPressed;
                    hidDevice.HangupEventReceived += OnEndCallPressed;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unsubscribes and disposes every handset, then swaps in an empty list, so later state
        /// pushes and GetConnectedHandsets see no devices.
        /// </summary>
        private void UnInitializeHidDevices()
        {
            try
            {
                foreach (var hidDevice in _cachedHandsetDevices)
                {
                    hidDevice.AcceptEventReceived -= OnAcceptCallPressed;
                    hidDevice.RejectEventReceived -= OnRejectCallPressed;
                    hidDevice.HangupEventReceived -= OnEndCallPressed;
                    hidDevice.Dispose();
                }
                _cachedHandsetDevices = new List<HidWrapper.Devices.HidDevice>();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps each cached HID device's manufacturer and name. The result is empty after teardown,
        /// because teardown empties the list.
        /// </summary>
        private IEnumerable<ConnectedHeadset> GetConnectedHandsets()
        {
            var result = new List<ConnectedHeadset>();
            foreach (var hidDevice in _cachedHandsetDevices)
            {
                result.Add(new ConnectedHeadset
                {
                    ManufacturerName = hidDevice.Manufacturer,
                    ProductName = hidDevice.Name
                });
            }
            return result;
        }

        #endregion

        #endregion
    }
}
