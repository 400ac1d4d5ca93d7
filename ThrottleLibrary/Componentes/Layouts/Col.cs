/*
 * Lays out a container's components as a grid of ci.cols columns, filled row by row, and then
 * sizes the container, or a Carrusel's inner area, from the result. Components go left to right
 * into Row.Columna objects. A PageBreaker marks the current column and forces a new row. A
 * Separator is added to every column at the current height and is later stretched across all of
 * them. Column X positions are built up with ci.marginX between columns. Any exception is logged
 * and ends the layout at that point.
 */
using System;
using System.Collections.Generic;
using ThrottleLibrary.Util;
using System.Diagnostics;
using ThrottleLibrary.Componentes.Info;

namespace ThrottleLibrary.Componentes.Layouts
{
    public class Col
    {
        /// <summary>
        /// ci.cols is the number of Columna entries. A value of -1 turns off wrapping and page
        /// breaks, but the loop that builds the columns then creates none.
        /// </summary>
        public static void LocateRowLayoutComponents(Model.Container container, CarruselInfo ci)
        {
         
            List<Separator> separators = new List<Separator>();
            int rowindex = 0;
            int colindex = 0;
            int nel = 0;
            int containerheight = 0;
            int i = 0;
            List<Row.Columna> columns = new List<Row.Columna>(Math.Max(ci.cols, 0));
            for (int k = 0; k < ci.cols; k++)
            {
                Row.Columna r = new Row.Columna(ci.marginY);
                r.TopMargin = ci.topmargin;
                r.Alignment = ci.colalignment;
                r.MinWidth = ci.mincolwidth;
                columns.Add(r);
            }
            try
            {
                foreach (AbsComponente a in container.Componentes)
                {
                    // Dummy placeholders take no cell.
                    if (a is Dummy) { continue; }
                    else
                        if (a is PageBreaker)
                    {
                        if (ci.cols != -1)
                        {
                            columns[colindex].PageBreak = true;
                            // Setting nel to cols makes the modulo check below start a new row.
                            nel = ci.cols; //nunca estará completa
                        }
                    }
                    else
                        if (a is Separator)
                    {
                        if (ci.cols != -1)
                        {
                            // The separator is placed below everything in the first column, plus
                            // marginY.
                            int currenttop = columns[0].GetHeight() + ci.marginY;
                            if (rowindex == 0) { colindex--; }
                            separators.Add((Separator)a);
                            ((Separator)a).Direction = Util.LinearLayoutDirection.WIDGET;
                            ((Separator)a).Width = 0;
                            foreach (Row.Columna c in columns)
                            {
                                c.Add(a);
                                c.height = currenttop + a.Height;
                            }
                            a.Y = currenttop;
                            nel = ci.cols;//una separación pertenece a todas las filas
                        }
                    }
                    else
                    {
                        // With cols 3, components A, B, C and D land at (0,0), (0,1), (0,2) and
                        // (1,0).
                        a.setPos(rowindex, colindex);

                        columns[colindex].Add(a);
                        colindex++;
                        nel++;
                        
                    }//else

                    if (ci.cols != -1)
                    {
                        // Every cols elements, rowindex moves forward and colindex returns to the
                        // first Columna.
                        if (nel % ci.cols == 0)//si se completa una fila 
                        {
                            rowindex++;
                            colindex = 0;
                        }
                    }

                }//foreach
                // Only the first column's height is measured.
                i = Math.Max(i, columns[0].GetHeight() + ci.marginY);
                //calculamos las posiciones de las celdas de la fila
                int widthoffset = 0;
                // For example, widths 50 and 60 with marginX 5 put the columns at X 0 and X 55.
                foreach (Row.Columna c in columns)
                {
                    c.SetPosX(widthoffset);
                    widthoffset = widthoffset + c.GetWidth() + ci.marginX;
                }
                if (container is Carrusel)
                {
                    Carrusel existingCarousel = (Carrusel)container;
                    existingCarousel.InnerWidth = columns.Count > 0? columns[columns.Count - 1].GetRight() + ci.marginX : 0;
                }
                else
                {
                    container.Width = columns.Count > 0 ? columns[columns.Count - 1].GetRight() + ci.marginX : 0;
                }
                

                // A ci.Height of 0 means no height was given, so the measured height is used,
                // raised to at least ci.Minheight.
                if (ci.Height != 0) //has been specified
                {
                    container.Height = ci.Height;
                }
                else
                {
                    container.Height = Math.Max( Math.Max(i, containerheight),ci.Minheight);
                }
                if (container is Carrusel)
                {
                    Carrusel existingCarousel = (Carrusel)container;
                    existingCarousel.InnerHeight = Math.Max(Math.Max(i, containerheight), ci.Minheight);
                }

                // Separators span from 0 to one pixel short of the last column's right edge.
                widthoffset = columns[ci.cols-1].GetRight()-1;
                foreach (Separator c in separators)
                {
                    c.X = 0;
                    c.Width = widthoffset;
                }
               
            }
            catch (Exception ee)
            {
                Debug.WriteLine("" + ee);
            }
        }
    }
}
