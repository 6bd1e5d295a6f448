/*
 * Names the parameters a command can carry, from Time through Weekdays.
 */
namespace Welnodex.V16.Core.Interfaces.Common
{
	public enum CommandParameter
	{
		Time,
		Offset,
		Duration,
		EndTime,
		Pause,
		Cannel,
		Weekdays
	}
}
