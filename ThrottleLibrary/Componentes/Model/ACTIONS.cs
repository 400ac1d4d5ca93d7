/*
 * Action kinds numbered 0 to 5, such as setting, refreshing or adding.
 */
namespace ThrottleLibrary.Componentes.Model
{
    public enum ACTIONS
    {
        Set = 0,
        Refresh = 1,
        RefreshRectangle = 2,
        Add = 3,
        Complement = 4,
        BringToFront = 5,
    }
}
