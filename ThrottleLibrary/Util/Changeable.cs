/*
 * Defines a value source that raises Changed carrying its value and can attach to or detach from a
 * ListenerPool.
 */
using ThrottleLauncher.PluginFrameWork;

namespace ThrottleLibrary.Util
{
	public delegate void ThrottleChangedEventHandler(Changeable sender, ThrottleChangedEventsArgs args);

	public interface Changeable
	{
		event ThrottleChangedEventHandler Changed;
		object GetValue();
		void RaiseChange();
		void RegisterUpdate(ListenerPool lp);
		void UnregisterUpdate(ListenerPool lp);
	}
}
