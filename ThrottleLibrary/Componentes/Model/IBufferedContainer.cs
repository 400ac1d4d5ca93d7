/*
 * Lets a container hand out its back buffer bitmap, given a paint flag.
 */
using System.Drawing;

namespace ThrottleLibrary.Componentes.Model
{
    public interface IBufferedContainer
    {
        Bitmap getBackBuffer(bool paint);
    }
}
