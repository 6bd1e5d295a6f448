namespace Welnodex.V16.Core.Interfaces.Common
{
	/// <summary>
	/// These are switching command kinds. Their numeric values follow declaration order, so
	/// reordering them changes any stored value.
	/// </summary>
	public enum CommandType
	{
		On,
		Off,
		Impulse,
		Cycle,
		RandomOn,
		RandomOff,
		Dim,
		Sequence,
		CyclingUp,
		CyclingDown,

		// Other names of the kinds above, as the callers write them.
		HoldOnState = On,
		Permanent = Impulse,
		Pulse = Cycle,
		Random = RandomOn
	}
}
