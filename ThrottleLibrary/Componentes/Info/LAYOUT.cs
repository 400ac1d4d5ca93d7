/*
 * Layout choices numbered 0 to 2: free placement, rows or columns.
 */
namespace ThrottleLibrary.Componentes.Info
{
    public enum LAYOUT
    {
        Free = 0,
        Rows = 1,
        Cols = 2,
    }
}
