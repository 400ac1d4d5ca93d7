namespace ThrottleLauncher.PluginFrameWork
{
	/// <summary>
	/// Marks a holder of rows of values that plugins fill and the launcher shows (InfoList).
	/// </summary>
	public interface Store
	{
	}
}
