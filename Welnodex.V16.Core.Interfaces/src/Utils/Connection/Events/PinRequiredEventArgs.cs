/*
 * Event data with a PIN-required flag; unlike most event args here, handlers can overwrite it.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class PinRequiredEventArgs : EventArgs
    {
        public PinRequiredEventArgs(bool isPinRequired)
        {
            IsPinRequired = isPinRequired;
        }

        public bool IsPinRequired { get; set; }
    }
}
