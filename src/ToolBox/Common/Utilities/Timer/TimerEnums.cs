/*
 * One enum says whether a timer fires once or repeats; the other picks its clock.
 */
namespace GaltaRio.ToolBox.Common.Utilities.Timer
{
	public enum TimerType
	{
		ONESHOT,
		PERIODIC
	}

	public enum TimerClock
	{
		REALTIME,
		GAMETIME
	}
}
