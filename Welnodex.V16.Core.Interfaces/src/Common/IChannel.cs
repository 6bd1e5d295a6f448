/*
 * Describes one channel: Id and number, each also with an Offset, and a user name with a default.
 * It holds state and relay status, service-hour counters with a reset flag, availability, and the
 * last state update as text.
 */
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Interfaces.Common
{
  public interface IChannel
  {
    int Id { get; }

    int ChannelNr { get; }

    int Offset { get; }

    string Name { get; set; }

    string DefaultName { get; }

    ChannelStateType State { get; set; }

    bool RelaisStatus { get; set; }

    uint ServiceHourCounter { get; set; }

    uint ServiceHourCounterActual { get; set; }

    bool ResetServiceHourCountActual { get; set; }

    bool IsAvailable { get; set; }

    int ChannelIdWithOffset { get; }

    int ChannelNrWithOffset { get; }

    string LastStateUpdate { get; set; }

    IChannel Clone();
  }
}
