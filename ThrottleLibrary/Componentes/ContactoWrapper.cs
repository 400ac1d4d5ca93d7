/*
 * Adapts a Contacto to the Componente interface so a contact can be drawn and clicked inside a
 * Carrusel. The constructor calls use on the contact, and Dispose calls unuse to pair with it. All
 * painting and clicks are passed to the contact, using the wrapper's width and height.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ThrottleLibrary.Util;


namespace ThrottleLibrary.Componentes
{
    public class ContactoWrapper : Componente
    {
        Contacto c;
        public override void Dispose()
        {
            this.c.unuse();
        }
        public ContactoWrapper(Contacto c, int Width, int Height,Color backcolor,Carrusel tw) 
            : base(tw) 
        {
            this.c = c;
            this.c.use();
            this.Width = Width;
            this.Height = Height;
            this.backcolor = backcolor;
            this.SetName(c.GetName());
        }
        /// <summary>
        /// Draws at the given point without storing it, so X and Y keep the last position recorded
        /// by Paint.
        /// </summary>
        public override void PaintNoremenber(int x, int y, System.IntPtr hdc)
        {
            c.Paint(x, y, Width, Height, hdc);
        }
        public override void Paint(int x, int y, System.IntPtr hdc)
        {
            c.Paint(x, y, Width, Height, hdc);
            // Remembered so the Graphics overload below draws at the last point given here.
            X = x;
            Y = y;
        }
        public override void Paint(System.Drawing.Graphics gxBuffer, bool pressed)
        {
            // Draws the background first, then the contact on top, passing pressed through.
            paintBackGround(gxBuffer);
            c.Paint(gxBuffer,pressed,X,Y,Width,Height);
        }
        public override void Click(ThrottleWindow mf)
        {
            this.c.Click(mf);
        }
    }
    
}
