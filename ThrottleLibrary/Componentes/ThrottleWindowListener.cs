/*
 * Contract for the host window: closing, hiding, minimizing, its handle, skin, graphics, size and
 * focus, filling a background rectangle, and invoking a delegate.
 */
using System;
using System.Drawing;

using ThrottleLibrary.Util;

namespace ThrottleLibrary.Componentes
{
	/// <summary>
	/// Description of IThrottleWindow.
	/// </summary>
	public interface ThrottleWindowListener
	{
		void Close ();
        void Hide ();
        Skin GetSkin();
		void minimize();
		IntPtr GetHandle();
		GraphicsWrapper GetGraphics();
		Point GetSize();
        void FillBackground(GraphicsWrapper g, Rectangle rect);
		bool isFocused();
        object Invoke(Delegate method);

    }
}
