using System;
using System.Drawing;
using ThrottleLibrary.Util;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Microsoft.WindowsMobile.PocketOutlook;
using ThrottleLibrary.Util.Images;
using ThrottleLibrary.Componentes.Events;
using ThrottleLibrary.Componentes.Model;

namespace ThrottleLibrary.Componentes
{
	/// <summary>
	/// Summary description for AbsComponente.
	/// </summary>
    public abstract class AbsComponente : RootObject, IDisposable, IComponente
    {
        public EventWrapper Events;
		/// <summary>
		/// fillback asks the component to repaint its parent's background under itself before
		/// drawing.
		/// </summary>
		public abstract void Paint(int xoffset, int yoffset, GraphicsWrapper g,bool fillback);
        public abstract void PaintDirect(int X, int Y, int Width, int Height, GraphicsWrapper g);
        public abstract bool ContainsPoint(ref Point p);
		public abstract int GetRowSpan();
		public abstract void setPos(int row,int col);
		public abstract bool isPos(int row, int col);
		public abstract int GetRow();
		public abstract int GetCol();
		public abstract bool GetStatus();
		public abstract void SetStatus(bool st);
		// Returns true when GetRealImage changes, to put true and false
		public abstract bool Changed();

		public abstract void RegisterImageCopy(Bitmap img, Point p);


		/// <summary>
		/// Sets the parent before anything else, because Width, Height, X, Y and Locked can all
		/// read Parent.
		/// </summary>
		public AbsComponente(Container tw) {
            this.Parent = tw;
        }

        public Rectangle AbsolutePosition
        { 
            // A root reports its own rectangle; a child asks its parent to convert its bounds to
            // absolute coordinates.
            get { return (Parent != this)? Parent.GetAbsoluteBounds(this) : Rectangle; }
        }
        
        public virtual void MouseOver(Point point) {
            if (Events != null)
                Events.RaiseEvent(Event.EventNames.MouseOver, this);
        }

        public virtual void MouseUp(Point point) {
            if (Events != null)
                Events.RaiseEvent(Event.EventNames.MouseUp, this);
        }

        public virtual void MouseDown(Point point)
        {
            if (Events != null)
                Events.RaiseEvent(Event.EventNames.MouseDown, this);
        }

		public virtual void Click(Point point, ThrottleWindow mf ) {
            if (Events != null)
                Events.RaiseEvent(Event.EventNames.Click, this);
		}
	}	
	/// <summary>
	/// Clase Componente en bruto, este componente además maneja la posición mediante fila y columna.
	/// </summary>
	public abstract class Componente: AbsComponente
	{
		/// <summary>
		/// Fila del componente.
		/// </summary>
		private int row;

		/// <summary>
		/// Columna del componente.
		/// </summary>
		private int col;

		/// <summary>
		/// Selección del componente.
		/// </summary>
		private bool status;
        /// <summary>
        /// Number of grid rows this component covers, starting at its own row.
        /// </summary>
        protected int rowspan = 1;
		

        public Componente(Container tw) : base(tw)  { }

        public abstract override void Click(Point point, ThrottleWindow mf);

		public void paintBackGround(int xoffset, int yoffset, GraphicsWrapper g)
		{
            // Locks on the Graphics object, so paints that run on other threads and share it
            // cannot interleave.
            lock (g.g) {
			   int x=X;
			   int y=Y;
                Region clip = g.g.Clip;
                try
                {
                    Region aux = clip.Clone();
                    // Limits the clip to this component's absolute bounds, so the parent's
                    // background fill only touches this area.
                    aux.Intersect(Parent.GetAbsoluteBounds(this));
                    g.g.Clip = aux;
                    Parent.fillBackground(g, true);
                }
                catch (Exception e)
                {
                    Debug.WriteLine("" + e,"Exception");
                }
                // Restores the original clip even when the fill throws, so later drawing is not
                // clipped to this component.
                g.g.Clip = clip;
            }
		}

        public override bool ContainsPoint(ref Point p)
        {
            if (!Visible) return false;
            // The test uses strict comparisons, so points on the border lie outside. A hidden
            // component never contains a point.
            return X < p.X && p.X < X + Width && Y < p.Y && p.Y < Y + Height;
        }


		public override int GetRowSpan() {
			return rowspan;
		}

        public override void PaintDirect(int X, int Y, int Width, int Height, GraphicsWrapper g)
        {

        }

        public override void Paint(int xoffset, int yoffset, GraphicsWrapper g, bool fillback)
        {
            int x = X + xoffset;
            int y = Y + yoffset;
            if (GetStatus())
            {
                lock (g.g)
                {
                    if (Parent.Skin.selImage != null)
                    {
                        Parent.Skin.selImage.Draw(g.GetHdc(), x, y, Width, Height);
                        g.ReleaseHdc();
                    }
                    else
                        if (Parent.Skin.paintline)
                            g.g.DrawRectangle(new Pen(Parent.Skin.lineColor), x, y, Width - 1, Height - 1);
                }
            }   
        }

        public override void RegisterImageCopy(Bitmap img, Point p) { }
		/// <summary>
		/// Método para editar le valor de fila de la componente.
		/// </summary>
		/// <param name="row">Fila del componente.</param>
		public override void setPos(int row,int col) {
			this.row=row;
			this.col=col;
		}

        public override bool isPos(int row, int col)
        {
            // True for any row from row to row + rowspan - 1 in the same column. For example, row
            // 2 with rowspan 3 matches rows 2, 3 and 4.
            return this.col == col && this.row <= row && this.row + rowspan > row;
        }

		/// <summary>
		/// Método para retornar el valor de fila del componente.
		/// </summary>
		/// <returns>Fila del componente.</returns>
		public override int GetRow() {
			return row;
		}

		/// <summary>
		/// Método para retornar el valor de columna del componente.
		/// </summary>
		/// <returns>Columna del componente.</returns>
		public override int GetCol() {
			return col;
		}
		/// <summary>
		/// Método para retornar el valor de selección del componente.
		/// </summary>
		/// <returns>true si el componente está seleccionado.</returns>
		public override bool GetStatus() { return status; }
		/// <summary>
		/// Método para editar el valor de selección del componente.
		/// </summary>
		/// <param name="st">true para seleccionar el componente.</param>
		public override void SetStatus(bool st) { status=st; }

		/// <summary>
		/// Returns true when GetRealImage changes, to put true and false
		/// </summary>
		/// <returns></returns>
		public override bool Changed()
		{
			// We never exchange
			return false;
		}
	}
}
