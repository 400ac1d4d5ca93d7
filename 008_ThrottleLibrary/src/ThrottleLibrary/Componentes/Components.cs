namespace ThrottleLibrary.Componentes
{
    /// <summary>
    /// Values follow declaration order starting at 0, so reordering the members changes their
    /// numbers.
    /// </summary>
    public enum COLALIGNMENT
    {
        Left,Middle,Right
    }

    public enum SCROLLINGMODE
    {
        Kinetic, Direct, Paged, None, Auto, WheelOfFortune, PerItem
    }
}
