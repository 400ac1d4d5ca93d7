using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using ThrottleLibrary.Util;
using Microsoft.WindowsMobile.PocketOutlook;
using System.Drawing;
using ThrottleLibrary.Componentes.Events;
using ThrottleLibrary.Componentes.Model;

namespace ThrottleLibrary.Componentes
{
	/// <summary>
	/// Summary description for Contacto.
	/// </summary>
	public class Contacto : Componente
	{
		private System.Drawing.Point plocation=new System.Drawing.Point(0,0);
		private String texto="";
        private Contact contacto;

        public ItemId itemid;
		/// <summary>
		/// Representación física del avatar del contacto.
		/// </summary>
		public System.Drawing.Image bm;

		/// <summary>
		/// true si se pinta el texto del contacto
		/// </summary>
		public bool PaintText = true;

		/// <summary>
		/// true si el contacto está cargado como texto
		/// </summary>
		public bool text;

		public bool disposed = false;


		public override void Dispose()
		{
			freeResources();
			disposed=true;
		}

		public override void freeResources()
		{
			if (bm!=null && !disposed) 
				bm.Dispose();
			base.freeResources();
		}


		public override void loadResources()
		{
			global::ThrottleLibrary.Util.ContactLoading.loadContact(this,contacto);
		}

		/// <summary>
		/// Constructor del objeto Contacto. 
		/// </summary>
		/// <param name="c">El contacto del outlook.</param>
		/// <param name="Width">Ancho del widget.</param>
		/// <param name="Height">Alto del widget.</param>
		public Contacto(Contact c, int Width, int Height, Container tw) : base(tw)
		{
            contacto = c;
            itemid = c.ItemId;
			text=true;
			// '~' separates name parts. Each part ends up on its own drawn line, and spaces inside
			// a name also split lines.
			if (c.FirstName.Length!=0) texto=texto+c.FirstName+"~";
			if (c.LastName.Length!=0) texto=texto+c.LastName+"~";
			if (c.Nickname.Length!=0) texto=texto+"("+c.Nickname+")";
			// The result is discarded; painting splits the text again, which shows each name part
			// on its own line.
			texto.Split(new Char[] {'~',' '});
			this.Width=Width;
			this.Height=Height;
            global::ThrottleLibrary.Util.ContactLoading.loadContact(this,c);
		}

		/// <summary>
		/// Pinta el objeto en un GraphicsWrapper
		/// </summary>
		/// <param name="offsetx">Desplazamiento horizontal</param>
		/// <param name="offsety">Desplazamiento vertical</param>
		/// <param name="g">Graphics del framework</param>
		/// <param name="fillback">true para pintar antes el fondo</param>
		public override void Paint(int offsetx, int offsety, GraphicsWrapper g,bool fillback) {
			if (fillback) 
				paintBackGround(offsetx,offsety,g);
			base.Paint(offsetx,offsety,g,fillback);
			Paint(g,GetStatus(),X+offsetx,Y+offsety, Width, Height,Parent.Skin,Parent);
		}

        public override void PaintDirect(int X, int Y, int Width, int Height, GraphicsWrapper gxBuffer)
        {
        	try
			{
			lock(gxBuffer.g) {
				if (bm!=null) {
					Rectangle rdest=new Rectangle(X,Y,Width,Height);
					// plocation picks this widget's area within bm, which can be a shared image
					// registered through RegisterImageCopy.
					Rectangle rsrc=new Rectangle(plocation.X,plocation.Y,this.Width,this.Height);
					gxBuffer.g.DrawImage(bm,rdest, rsrc,GraphicsUnit.Pixel);
				} else {
					String[] partes=texto.Split(new Char[] {'~',' '});
					IntPtr hg=gxBuffer.GetHdc();
					Rectangle r=new Rectangle(X,Y,X+Width,Height+Y);
					if (Parent.Window.config.nofoto!=null) Parent.Window.config.nofoto.Draw(hg,X,Y,Width,Height);
					int yoffset=0;
					// The HDC has to be released before the GDI+ text calls below.
					gxBuffer.ReleaseHdc();
					if (PaintText==true)
						foreach (String parte in partes) {
							SizeF tsize=gxBuffer.g.MeasureString(parte,Parent.Skin.textfont);
							gxBuffer.g.DrawString(parte,Parent.Skin.textfont,new SolidBrush(Parent.Skin.textColor),X+2,Y+yoffset+10);
							// Lines are stacked by their measured height, with the first one
							// starting 10 pixels below the top.
							yoffset+=(int)tsize.Height;
						}
				}
			}
			}
			catch(Exception e) {
                Debug.WriteLine("" + e, "Exception");
			}
        }
		/// <summary>
		/// Pinta el objeto en un GraphicsWrapper
		/// </summary>
		/// <param name="gxBuffer">Graphics del framework</param>
		/// <param name="pressed">Si está pulsado presionado desplaza el texto y bordes 3 píxeles</param>
		/// <param name="X">Desplazamiento horizontal</param>
		/// <param name="Y">Desplazamiento vertical</param>
		/// <param name="Width">Ancho</param>
		/// <param name="Height">Alto</param>
		/// <param name="skin">Skin con la fuente y el color del texto</param>
		private void Paint(GraphicsWrapper gxBuffer, bool pressed, int X, int Y, int Width, int Height, Skin skin, Container tw) {
			int presion=(pressed?3:0);
			try
			{
			lock(gxBuffer.g) {			
				if (bm!=null)
				{
					Rectangle rdest=new Rectangle(X+presion,Y+presion,Width-2*presion,Height-2*presion);
					Rectangle rsrc=new Rectangle(plocation.X,plocation.Y,Width,Height);
					gxBuffer.g.DrawImage(bm,rdest, rsrc,GraphicsUnit.Pixel);
				} else {
					String[] partes=texto.Split(new Char[] {'~',' '});
					IntPtr hg=gxBuffer.GetHdc();
					Rectangle r=new Rectangle(X+presion,Y+presion,X+Width-presion,Height+Y-presion);
					if (Parent.Window.config.nofoto!=null) 
					lock(Parent.Window.config.nofoto)
					Parent.Window.config.nofoto.Draw(hg,X+presion,Y+presion,Width-2*presion,Height-2*presion);
					int yoffset=0;

					gxBuffer.ReleaseHdc();
					if (PaintText==true)
					foreach (String parte in partes) {
						SizeF tsize=gxBuffer.g.MeasureString(parte,skin.textfont);
						gxBuffer.g.DrawString(parte,skin.textfont,new SolidBrush(skin.textColor),X+presion+2,Y+presion+yoffset+10);
						yoffset+=(int)tsize.Height;
					}
				}
			}
			}
			catch(Exception e) {
                Debug.WriteLine("" + e, "Exception");
			}
		}

		
		/// <summary>
		/// Lanza el diálogo de propiédades del contacto cuando se pulsa sobre el widget.
		/// </summary>
		/// <param name="point">Punto donde se ha pulsado el widget.</param>
		/// <param name="mf">Ventana de Throttle</param>
		public override void Click(Point point, ThrottleWindow mf)
        {
            Dictionary<String, String> parameters = new Dictionary<String, String>();
            parameters["contactId"] = itemid.ToString();
            // The dialog fallback runs only when no registered handler accepts the click. Events
            // must not be null here, because it is not checked.
            if (!Events.RaiseEvent(Event.EventNames.Click, this, parameters))
            {
                Debug.WriteLine("Events wrong");
                OutlookSession os = null;
                os = new OutlookSession();
                ContactCollection cc = os.Contacts.Items;
                foreach (Contact c in cc)
                {
                    if (itemid == c.ItemId)
                    {
                        // The contact dialog runs on its own thread, so Click returns without
                        // waiting for it.
                        Thread pinta = new Thread(new ThreadStart(c.ShowDialog));
                        pinta.Start();
                        break;
                    }
                }
                os.Dispose();
            }
		}

        public override void RegisterImageCopy(Bitmap img, Point p)
        {
            // A replacement image is taken only when the contact already has a photo; contacts
            // shown as text ignore it.
            if (bm!=null) {
               // Disposes the current image and sets disposed, so freeResources will not dispose
               // the new image.
               Dispose();
               bm=img;
               plocation=p;
            }    
        }
    }
}
