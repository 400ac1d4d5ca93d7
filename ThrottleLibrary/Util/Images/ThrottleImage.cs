using System;

namespace ThrottleLibrary.Util.Images
{
    /// <summary>
    /// An image the launcher can paint: through an ITLGraphics, or straight onto a device context.
    /// </summary>
    public interface ThrottleImage
    {
        uint Width { get; }
        uint Height { get; }
        /// <summary>
        /// True when the image can be dropped and loaded again by Recover.
        /// </summary>
        bool CanBeRecovered { get; }
        void Recover();
        void Dispose();
        ThrottleImage Clone();
        void Draw(ITLGraphics g, int X, int Y, int Width, int Height);
        void Draw(IntPtr hdc, int X, int Y, int Width, int Height);
    }
}
