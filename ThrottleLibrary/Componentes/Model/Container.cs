/*
 * Holds an ordered list of child components and a list of groups, and forwards window, skin, back
 * buffer and focus up the parent chain. The order of the child list is also the stacking order:
 * BringToFront reorders it and then repeats the move in each parent. Hit testing walks the
 * children and shifts the point into each child's own coordinates. Loading and freeing resources
 * cascade to every child. Painting, absolute positioning and reloading are left to subclasses.
 */
using System;
using System.Collections.Generic;
using ThrottleLibrary.Util;
using System.Drawing;

namespace ThrottleLibrary.Componentes.Model
{
    public abstract class Container : AbsComponente, IBufferedContainer
    {
        private List<Grupos.IGrupo> grupos = new List<Componentes.Grupos.IGrupo>();
        
        /// <summary>
        /// False by default; subclasses override it to opt in.
        /// </summary>
        public virtual bool AdvancedEvents
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The child list is created here, so Componentes is never null unless a caller assigns
        /// null.
        /// </summary>
        public Container(Container parent)
            : base(parent)
        {
            
            componentes = new List<AbsComponente>();
        }

        /// <summary>
        /// Resolves through the parent chain. A container with no parent would fail here unless a
        /// subclass overrides it.
        /// </summary>
        public virtual ThrottleWindow Window
        {
            get
            {
                return Parent.Window;
            }
        }

        public virtual Skin Skin
        {
            get
            {
                return Parent.Skin;
            }
        }
        /// <summary>
        /// A Widget moves only to the end of the run of Widgets that follows it, so it stays below
        /// the next non-Widget child. For example, in [W0, W1, W2, C3], moving W0 stops the scan at
        /// index 3. Removing W0 shifts the rest left, so it is inserted at 2, giving [W1, W2, W0,
        /// C3]. Any other child goes to the very end. The call then repeats upward until a
        /// container that is its own parent.
        /// </summary>
        public void BringToFront(RootObject obj)
        {
            AbsComponente comp = (AbsComponente)obj;
            if (comp is Widget)
            {
                int index = Componentes.IndexOf(comp);
                while (index < Componentes.Count && Componentes[index] is Widget)
                {
                    index++;
                }
                Componentes.Remove(comp);
                // When the scan reaches the end of the list, index - 1 equals the shortened Count,
                // so the child is appended instead.
                if (index - 1 < Componentes.Count)
                {
                    Componentes.Insert(index - 1, comp);
                }
                else
                {
                    Componentes.Add(comp);
                }
            }
            else
            {
                Componentes.Remove(comp);
                Componentes.Add(comp);
            }
            if (Parent != this)
            {
                Parent.BringToFront(this);
            }
        }
        public List<Grupos.IGrupo> Groups
        {
            get
            {
                return grupos;
            }
            set
            {
                grupos = value;
            }
        }
        /// <summary>
        /// Asks each group to detect its changes, in list order.
        /// </summary>
        public void Update()
        {
            foreach (Grupos.IGrupo g in Groups)
            {
                g.DeteccionDeCambios();
            }

        }
        private List<AbsComponente> componentes;

        public List<AbsComponente> Componentes
        {
            get { return componentes; }
            set { componentes = value; }
        }

        /// <summary>
        /// Depth-first search by reference through nested containers.
        /// </summary>
        public bool Contains(AbsComponente ic)
        {
            foreach (AbsComponente comp in componentes)
            {
                if (comp == ic)
                {
                    return true;
                }
                else if (comp is Container && ((Container)comp).Contains(ic))
                {
                    return true;
                }
            }
            return false;
        }

        public Rectangle GetAbsoluteBounds(AbsComponente ic)
        {
            Point absloc = GetAbsolutePosition(ic);
            return new Rectangle(absloc.X, absloc.Y, ic.Width, ic.Height);
        }

        /// <summary>
        /// Only a container with a null parent asks the window directly.
        /// </summary>
        public virtual Bitmap getBackBuffer(bool paint)
        {
            if (Parent != null)
            {
                return Parent.getBackBuffer(paint);
            }
            return Window.getBackBuffer(paint);
        }
        private AbsComponente FocusedComponent;
        public virtual AbsComponente Focused
        {
            get
            {
                return FocusedComponent;
            }
            // Focus spreads upward: focusing a child makes this container the focused child of its
            // parent. Clearing focus clears the parent's focus only if the parent still points at
            // this container, so a sibling's focus is kept.
            set
            {
                FocusedComponent = value;
                if (Parent != this)
                {
                    if (value != null)
                    {
                        Parent.Focused = this;
                    }
                    else if( Parent.Focused == this )
                    {
                        Parent.Focused = null;
                    }
                }
            }
        }

        public abstract void fillBackground(GraphicsWrapper g, bool force);

        public abstract void PaintComponent(AbsComponente ic);

        /// <summary>
        /// The inequalities are strict, so points on the edge count as outside. Hidden containers
        /// never match.
        /// </summary>
        public override bool ContainsPoint(ref Point p)
        {
            if(!Visible)
            {
                return false;
            }
            return X < p.X && p.X < X + Width && Y < p.Y && p.Y < Y + Height;
        }

        /// <summary>
        /// p is in the parent's coordinates and rp in this container's. Children are checked from
        /// last to first. Each non-null result from a nested container replaces the previous one.
        /// If no child yields a result, this container itself is returned when it is an ICarrusel.
        /// </summary>
        public ICarrusel GetSelectedCarrusel(Point p)
        {
            if (!Visible)
            {
                return null;
            }
            ICarrusel ret = null;
            Point rp = new Point(p.X - X, p.Y - Y);
            if (ContainsPoint(ref p))
            {
                if (this is ICarrusel)
                    ret = (ICarrusel)this;
                for (int i = this.Componentes.Count; i > 0; i--)
                {
                    AbsComponente comp = Componentes[i-1];
                    if (comp is Container)
                    {
                        Container ic = (Container)comp;
                        if (ic.Visible && ic.ContainsPoint(ref rp))
                        {
                            ICarrusel r = ic.GetSelectedCarrusel(rp);
                            if (r != null)
                            {
                                ret = r;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        public abstract Point GetAbsolutePosition(AbsComponente ic);

        public abstract void Paint(GraphicsWrapper gw, bool p1, bool p2);

        public override void RegisterImageCopy(Bitmap img, Point p)
        {
        }

        /// <summary>
        /// Public and defaults to a single row.
        /// </summary>
        public int rowspan = 1;
        public override int GetRowSpan()
        {
            return rowspan;
        }

        public override void PaintDirect(int X, int Y, int Width, int Height, Util.GraphicsWrapper g)
        {
            
        }


        /// <summary>
        /// Frees this container before its children; loadResources uses the reverse order.
        /// </summary>
        public override void freeResources()
        {
            base.freeResources();
            foreach (AbsComponente comp in Componentes)
            {
                comp.freeResources();
            }
        }

        public override void loadResources()
        {
            foreach (AbsComponente comp in Componentes)
            {
                comp.loadResources();
            }
            base.loadResources();
        }

        public abstract void Reload();

        private int row;
        private int col;
        public override void setPos(int row, int col)
        {
            this.row = row;
            this.col = col;
        }

        /// <summary>
        /// Since the arguments are integers, the row test reduces to equality. The column must also
        /// match exactly.
        /// </summary>
        public override bool isPos(int row, int col)
        {
            return this.col == col && this.row <= row && this.row + 1 > row;
        }

        public override int GetRow()
        {
            return row;
        }

        public override int GetCol()
        {
            return col;
        }

        private bool status = false;
        public override bool GetStatus()
        {
            return status;
        }

        public override void SetStatus(bool st)
        {
            status = st;
        }

        /// <summary>
        /// Always false, so change detection does not flag containers themselves.
        /// </summary>
        public override bool Changed()
        {
            return false;
        }
    }
}
