namespace TodayPlugin{
	/// <summary>
	/// The window state a setup's "status" param gives Config.State; the Today item always shows
	/// the main, not full screen, state.
	/// </summary>
	public enum State{
	MAIN=0
	};

}
