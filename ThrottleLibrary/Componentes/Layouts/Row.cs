using System;
using System.Collections.Generic;
using ThrottleLibrary.Util;
using System.Diagnostics;
using ThrottleLibrary.Componentes.Info;

namespace ThrottleLibrary.Componentes.Layouts
{
    /// <summary>
    /// Row-first layout: components fill one column down its ci.rows slots (a component takes
    /// GetRowSpan() of them) before the next column starts to its right.
    /// </summary>
    public class Row
    {
        /// <summary>
        /// A page break ends the current column, and the next column starts on the next page, a
        /// whole number of container widths from the left. A separator takes a column of its own
        /// and is stretched down the whole height once the height is known.
        /// </summary>
        public static void LocateRowLayoutComponents(Model.Container container, CarruselInfo ci)
        {
            List<Separator> separators = new List<Separator>();
            List<Columna> cols = new List<Columna>();
            Columna current = null;
            int xindex = -1;
            int yindex = ci.rows;
            int i = 0;
            try
            {
                foreach (AbsComponente a in container.Componentes)
                {
                    if (a is Dummy) { continue; }
                    else
                        if (a is PageBreaker)
                    {
                        if (current != null)
                        {
                            current.PageBreak = true;
                            yindex = ci.rows;
                        }
                    }
                    else
                        if (a is Separator)
                    {
                        // Not a column of the grid: moving along the row skips it.
                        current = NewColumna(ci, cols);
                        separators.Add((Separator)a);
                        ((Separator)a).Direction = Util.LinearLayoutDirection.ROW;
                        ((Separator)a).Height = 0;
                        current.Add(a);
                        // nothing else goes into the separator's column
                        yindex = ci.rows;
                    }
                    else
                    {
                        // A component that does not fit in the slots left starts a new column,
                        // unless the column is still empty.
                        if (current == null || (yindex + a.GetRowSpan() > ci.rows && yindex > 0))
                        {
                            current = NewColumna(ci, cols);
                            xindex++;
                            yindex = 0;
                        }
                        a.setPos(yindex, xindex);
                        current.Add(a);
                        yindex += a.GetRowSpan();
                    }
                }
                foreach (Columna c in cols)
                {
                    i = Math.Max(i, c.GetHeight() + ci.marginY);
                }
                //calculamos las posiciones de las columnas
                int widthoffset = 0;
                foreach (Columna c in cols)
                {
                    c.SetPosX(widthoffset);
                    widthoffset = widthoffset + c.GetWidth() + ci.marginX;
                    if (c.PageBreak && container.Width > 0 && widthoffset % container.Width != 0)
                    {
                        widthoffset = (widthoffset / container.Width + 1) * container.Width;
                    }
                }
                if (container is Carrusel)
                {
                    Carrusel existingCarousel = (Carrusel)container;
                    existingCarousel.InnerWidth = cols.Count > 0 ? cols[cols.Count - 1].GetRight() + ci.marginX : 0;
                }
                else
                {
                    container.Width = cols.Count > 0 ? cols[cols.Count - 1].GetRight() + ci.marginX : 0;
                }

                if (ci.Height != 0) //has been specified
                {
                    container.Height = ci.Height;
                }
                else
                {
                    container.Height = Math.Max(i, ci.Minheight);
                }
                if (container is Carrusel)
                {
                    Carrusel existingCarousel = (Carrusel)container;
                    existingCarousel.InnerHeight = Math.Max(i, ci.Minheight);
                }

                // Separators are stretched to the bottom of the highest column, once all heights
                // are known.
                int heightoffset = i - ci.marginY - 1;
                foreach (Separator c in separators)
                {
                    c.Y = 0;
                    c.Height = heightoffset;
                }
            }
            catch (Exception ee)
            {
                Debug.WriteLine("" + ee);
            }
        }

        private static Columna NewColumna(CarruselInfo ci, List<Columna> cols)
        {
            Columna r = new Columna(ci.marginY);
            r.TopMargin = ci.topmargin;
            r.Alignment = ci.colalignment;
            r.MinWidth = ci.mincolwidth;
            cols.Add(r);
            return r;
        }

        /// <summary>
        /// One column of components stacked downwards, marginY apart and TopMargin (plus marginY)
        /// from the top. Its width is that of its widest component, at least MinWidth; narrower
        /// components are placed in it by Alignment.
        /// </summary>
        public class Columna
        {
            private int marginY;
            private int posX = 0;
            private List<AbsComponente> componentes = new List<AbsComponente>();

            public int TopMargin = 0;
            public COLALIGNMENT Alignment = COLALIGNMENT.Left;
            public int MinWidth = 0;
            /// <summary>
            /// Set when a page break follows this column.
            /// </summary>
            public bool PageBreak = false;
            /// <summary>
            /// Bottom edge of the lowest component, 0 while the column is empty.
            /// </summary>
            public int height = 0;

            public Columna(int marginY)
            {
                this.marginY = marginY;
            }

            public void Add(AbsComponente a)
            {
                a.Y = GetHeight() + marginY;
                height = a.Y + a.Height;
                componentes.Add(a);
            }

            public int GetHeight()
            {
                return Math.Max(height, TopMargin);
            }

            public int GetWidth()
            {
                int w = MinWidth;
                foreach (AbsComponente a in componentes)
                {
                    w = Math.Max(w, a.Width);
                }
                return w;
            }

            public void SetPosX(int x)
            {
                posX = x;
                int w = GetWidth();
                foreach (AbsComponente a in componentes)
                {
                    switch (Alignment)
                    {
                        case COLALIGNMENT.Middle: a.X = x + (w - a.Width) / 2; break;
                        case COLALIGNMENT.Right: a.X = x + w - a.Width; break;
                        default: a.X = x; break;
                    }
                }
            }

            public int GetRight()
            {
                return posX + GetWidth();
            }
        }
    }
}
