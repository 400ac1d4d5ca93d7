/*
 * Transparency modes numbered 0 to 3: Auto, None, Fake and True.
 */
namespace ThrottleLibrary.Componentes.Info
{
    public enum TRANSPARENCYMODE
    {
        Auto = 0,
        None = 1,
        Fake = 2,
        True = 3,
    }
}
