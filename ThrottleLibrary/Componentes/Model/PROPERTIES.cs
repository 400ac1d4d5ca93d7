/*
 * Property identifiers numbered 0 to 7 for naming, placing, sizing, showing or locking.
 */
namespace ThrottleLibrary.Componentes.Model
{
    public enum PROPERTIES
    {
        Name = 0,
        X = 1,
        Y = 2,
        Width = 3,
        Height = 4,
        Visible = 5,
        MoveLock = 6,
        Lock = 7,
    }
}
