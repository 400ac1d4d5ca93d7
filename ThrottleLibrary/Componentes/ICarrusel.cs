/*
 * Contract for a scrollable, paintable region placed at X and Y with a size. It takes presses and
 * clicks, hit-tests through ContainsPoint with the point passed by reference, sets scroll and
 * position, and paints through a GraphicsWrapper.
 */
using System.Drawing;

using ThrottleLibrary.Util;
namespace ThrottleLibrary.Componentes
{
	/// <summary>
	/// Description of ICarrusel.
	/// </summary>
	public interface ICarrusel
	{
        void ReleaseAll(GraphicsWrapper g);
        void Click(Point p, ThrottleWindow mf);
        bool ContainsPoint(ref Point p);
        void FixScrolling();
        int GetPosition();
        int Width{get;set;}
        int Height{get;set;}
        int X{get;set;}
        int Y{get;set;}
        int Bottom{get;}
        void Paint(GraphicsWrapper g, bool trasparent, bool backbuffer);
        void Press(ref Point p);
        bool Scrollable();
        void SetPosition(int PositionX, int PositionY);
        void SetScroll(int diffX, int diffY);
        bool AdvancedEvents { get; }
        void Update();
	}
}
