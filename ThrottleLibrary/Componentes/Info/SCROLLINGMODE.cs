/*
 * Scrolling modes with explicit values 0 to 6, fixing their integer form.
 */
namespace ThrottleLibrary.Componentes.Info
{
    public enum SCROLLINGMODE
    {
        Kinetic = 0,
        Direct = 1,
        Paged = 2,
        None = 3,
        Auto = 4,
        WheelOfFortune = 5,
        PerItem = 6,
    }
}
