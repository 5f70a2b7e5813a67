using SolvaRia.Headsets.Headsets;
using System;
using System.Collections.Generic;

namespace SolvaRia.Headsets.Interfaces
{
    /// <summary>
    /// The headsets of all supported makers as one: the softphone sets the call state, the headsets report their buttons.
    /// </summary>
    public interface IHeadsets : IDisposable
    {
        delegate void HeadsetActionHandler(HeadsetAction headsetAction, int pjCallId, string digits);

        event HeadsetActionHandler HeadsetAction;

        void SetDnD(bool isDnD);

        void SetIdle();

        void SetRinging(int pjCallId, string number = "", string name = "");

        void SetConnected(int pjCallId, string number = "", string name = "");

        void RefreshHidDevices();

        IEnumerable<ConnectedHeadset> GetConnectedHeadsets();
    }
}
