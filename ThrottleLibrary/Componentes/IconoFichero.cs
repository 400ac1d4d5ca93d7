/*
 * Shows a file or program icon as a grid widget. The constructor draws the icon onto a pink-filled
 * bitmap and sizes the widget from it. Paint draws that bitmap inside the skin's button frame,
 * with one color keyed out as transparent. Click either starts the stored path or, when actionexit
 * is set, kills the matching process. The removed flag links the two: Click sets it before
 * repainting the parent, and the next Paint of this icon returns at once and clears the flag.
 */
using System;
using ThrottleLibrary.Util;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ThrottleLibrary.Componentes.Model;


namespace ThrottleLibrary.Componentes
{
    public class IconoFichero : Componente {

		/// <summary>
		/// Representación física del fichero.
		/// </summary>
        private Bitmap imagen;

		/// <summary>
		/// Ruta del fichero.
		/// </summary>
        private String action;		

        public System.IO.FileSystemInfo fsi;
        private bool removed;
        /// <summary>
        /// When true, Paint draws a red cross over the icon and Click kills the process instead of
        /// starting it. It is set through changeAction.
        /// </summary>
        public bool actionexit;
        private int PID;

        public override void Dispose() {
            imagen.Dispose();
            imagen = null;
            fsi = null;
        }

        public override void freeResources()
        {
        }

        public override void loadResources()
        {
        }

        private String parametros = "";
        protected IconoFichero(Container tw) : base(tw) {}

        public IconoFichero(Icon icono, String path, String name, Container tw) : this(icono, path, name, 1, tw)
        {
        }

		public IconoFichero(Icon icono, String path, String name, float zoom, Container tw) : base(tw)
		{
			action=path;
            Width = icono.Width;
            Height = icono.Height;
            // The bitmap is filled with pink first, so pixels the icon leaves transparent end up
            // pink; Paint later uses pink as its color key.
            imagen = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            Graphics g=Graphics.FromImage(imagen);
            Rectangle rect=new Rectangle(0,0,Width,Height);
            using (SolidBrush pink = new SolidBrush(Color.Pink)) g.FillRectangle(pink,rect);
            g.DrawIcon(icono,0,0);
            g.Dispose();
            // Parent is already set by the base constructor, so tw must carry a Skin here.
            // Example: a 32-pixel icon with zoom 1.5 and margin 4 gives 32*1.5 + 2*4 = 56.
            Width= (int)(imagen.Width * zoom) + 2 * Parent.Skin.buttonbackmargin;
			Height= (int)(imagen.Height * zoom) + 2 * Parent.Skin.buttonbackmargin;
            // The caller's icon is disposed here, so it must not be used after construction.
            icono.Dispose();
		    Name=name;
		}

        public IconoFichero(Icon icono, String path, String name, System.IO.FileSystemInfo fsi, Container tw) : this (icono, path, name, tw) {
            this.fsi = fsi;
        }


        public IconoFichero(Icon icono, String path, String name, System.IO.FileSystemInfo fsi, float zoom, Container tw) : this(icono, path, name, zoom, tw)
        {
            this.fsi = fsi;
        }
		/// <summary>
		/// Pinta el objeto en un GraphicsWrapper
		/// </summary>
		/// <param name="offsetx">Desplazamiento horizontal</param>
		/// <param name="offsety">Desplazamiento vertical</param>
		/// <param name="gxBuffer">Graphics del framework</param>
		/// <param name="fillback">true para pintar antes el fondo</param>
		public override void Paint(int offsetx, int offsety, GraphicsWrapper gxBuffer,bool fillback) {
			
            // Skips exactly one paint after Click has killed the process, then clears the flag.
            if (removed) { removed = false; return; }
            if (fillback)
				paintBackGround(offsetx,offsety,gxBuffer);
			base.Paint(offsetx,offsety,gxBuffer,fillback);
            
            // A selected icon is drawn 3 pixels further inside on every side, which makes it look
            // pressed.
            int presion=GetStatus()?3:0;
            int x =X+offsetx;
            int y =Y+offsety;
            Rectangle vrect=new Rectangle (x + presion + Parent.Skin.buttonbackmargin, y + presion + Parent.Skin.buttonbackmargin, Width - 2*(presion + Parent.Skin.buttonbackmargin), Height - 2 * (presion + Parent.Skin.buttonbackmargin));
            if (Parent.Skin.buttonback!=null) lock (Parent.Skin.buttonback) Parent.Skin.buttonback.Draw(gxBuffer.GetHdc(), x, y, Width, Height); 
			ImageAttributes VImageAttributes=new ImageAttributes();
			// The top-left pixel becomes the transparent key unless its channels fall well below
			// pink. Example: black gives lev = 255+192+203 = 650, which is over 10, so pink is
			// keyed instead; exact pink gives 0 and is keyed as it is.
			Color color0=imagen.GetPixel(0,0);
			int lev=Color.Pink.B-color0.B+Color.Pink.R-color0.R+Color.Pink.G-color0.G;
			if (lev > 10) color0=Color.Pink;
			VImageAttributes.SetColorKey(color0,color0);
			gxBuffer.g.DrawImage(imagen,vrect,0,0,imagen.Width,imagen.Height,GraphicsUnit.Pixel,VImageAttributes);
            if (actionexit)
            {
                // The two strokes cross over the top-left quarter of the icon area.
                gxBuffer.g.DrawLine(new System.Drawing.Pen(Color.Red, 3), vrect.X, vrect.Y, vrect.X + vrect.Width/2, vrect.Y+vrect.Height/2);
                gxBuffer.g.DrawLine(new System.Drawing.Pen(Color.Red, 3), vrect.X + vrect.Width / 2, vrect.Y, vrect.X, vrect.Y + vrect.Height / 2);
            }
		}


       
        public void changeAction(bool exit) {
            this.actionexit = exit;
        }

        public void SetPid(int Pid) {
            PID = Pid;
        }
		/// <summary>
		/// Lanza una ruta que el usuario tiene guardada en un widget.
		/// </summary>
		/// <param name="point">Punto donde se ha pulsado el widget</param>
        /// <param name="mf">MainForm</param>
        public override void Click(Point point, ThrottleWindow mf)
        {
            if (action != null)
            {
                // The path ":exit" closes the whole application, and ":minimize" is accepted and
                // ignored.
                if (action.Equals(":exit")) { Application.Exit(); return; }
                if (action.Equals(":minimize")) { return; }
                try
                {
                    if (actionexit)
                    {
                        // Set before the repaint so that this icon's next Paint call is skipped.
                        removed = true;
                        WindowHelper.KillProcess(action, mf.GetHandle());
                        Parent.Update();
                        Parent.Paint(Parent.Window.GetGraphics(), true, true);
                    }
                    else
                        System.Diagnostics.Process.Start(action, parametros);
                }
                catch (Exception e)
                {
                    // Failures from starting or killing the process are only written to debug
                    // output.
                    Debug.WriteLine("" + e,"Exception");
                }
            }
        }
	}
}
