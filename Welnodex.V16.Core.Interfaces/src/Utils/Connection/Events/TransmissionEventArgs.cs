/*
 * Event data describing one transmission for a named timer through a named gateway: a message, a
 * Translate flag, a success flag and a transmission count exposed as TranmissionCount. Unlike most
 * event args here, every property has a public setter, so handlers can change the values.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Utils.Connection.Events
{
    public class TransmissionEventArgs : EventArgs
    {
        public TransmissionEventArgs(string name, string gatewayName, string message, bool translate, bool successful, int transmissionCount)
        {
            TimerName = name;
            GatewayName = gatewayName;
            Message = message;
            Translate = translate;
            Successful = successful;
            TranmissionCount = transmissionCount;
        }

        public string TimerName { get; set; }

        public string GatewayName { get; set; }

        public string Message { get; set; }

        public bool Translate { get; set; }

        public bool Successful { get; set; }

        public int TranmissionCount { get; set; }
    }
}
