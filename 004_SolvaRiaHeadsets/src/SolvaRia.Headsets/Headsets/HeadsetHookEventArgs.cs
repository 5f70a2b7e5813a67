/*
 * Carries a device's product id and whether its hook went off, as the arguments of an event.
 */
using System;

namespace SolvaRia.Headsets.Headsets
{
    internal class HeadsetHookEventArgs : EventArgs
    {
        internal HeadsetHookEventArgs(int productId, bool hookOff)
        {
            ProductId = productId;
            HookOff = hookOff;
        }

        internal int ProductId { get; set; }

        internal bool HookOff { get; set; }
    }
}
