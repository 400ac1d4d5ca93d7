namespace ThrottleLibrary.Util
{
    /// <summary>
    /// How a separator lies: along its row (the default), or across every column of a widget
    /// grid.
    /// </summary>
    public enum LinearLayoutDirection
    {
        ROW,
        WIDGET
    }
}
