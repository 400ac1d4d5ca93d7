/*
 * Column alignment values: left, middle and right, numbered 0 to 2.
 */
namespace ThrottleLibrary.Componentes.Info
{
    public enum COLALIGNMENT
    {
        Left = 0,
        Middle = 1,
        Right = 2,
    }
}
