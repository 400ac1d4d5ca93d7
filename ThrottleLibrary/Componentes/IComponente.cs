/*
 * Contract for one painted, clickable item. It has a name, a position and a size, and paints at an
 * offset or into a given rectangle. It reacts to pointer over, down, up and click, holds a grid
 * row and column with a row span, and reports a status flag and whether it changed.
 */
using System.Drawing;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.Componentes
{
    public interface IComponente
    {
        string Name { get; set; }

        int Width { get; set; }

        int Height { get; set; }

        int X { get; set; }

        int Y { get; set; }

        void Paint(int xoffset, int yoffset, GraphicsWrapper g, bool fillback);
        void PaintDirect(int X, int Y, int Width, int Height, GraphicsWrapper g);
        bool ContainsPoint(ref Point p);
        void Click(Point point, ThrottleWindow mf);

        void MouseOver(Point point);
        void MouseDown(Point point);
        void MouseUp(Point point);
        int GetRowSpan();
        void setPos(int row, int col);
        bool isPos(int row, int col);
        int GetRow();
        int GetCol();
        bool GetStatus();
        void SetStatus(bool st);
        bool Changed();
        void RegisterImageCopy(Bitmap img, Point p);        
        void Dispose();
    }
}
