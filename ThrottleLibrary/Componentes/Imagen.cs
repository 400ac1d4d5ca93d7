/*
 * Shows a picture as a clickable button. The constructor reads path, exec, params, rowspan, height
 * and name from an XML node, sizes itself from the image and hands itself to ImageLoading. Paint
 * draws the skin's button background and then bm inset by the skin margin, or a loading caption
 * while bm is null; RegisterImageCopy replaces bm together with the image's offset inside it.
 * Click runs the exec target with its params on a new thread that is kept in the window's
 * openthreads list. GetStatus marks a :page button whose params name the selected page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ThrottleLibrary.Util;
using System.Xml;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace ThrottleLibrary.Componentes
{
    public class Imagen : Componente
    {
        public bool disposed = false;
        public Bitmap bm;
        protected string action=null;
        public string path;
        public override void Dispose()
        {
            try
            {
                if (bm != null)
                {
                    bm.Dispose();
                }
            }
            catch (Exception)
            { }
            bm = null;
            disposed = true;
            base.Dispose();
        }
        protected string parametros = "";
        private Point plocation = new Point(0,0);
        public Imagen(XmlNode xn, Model.Container tw): base(tw)
        {
            try
            {
                if(xn.Attributes["path"]!=null)
                {
                    path=Parent.Window.config.parse(xn.Attributes["path"].InnerText);                  
                }
                if (xn.Attributes["exec"] != null)
                {
                    action= Tools.ParsePath(Parent.Window.config.parse(xn.Attributes["exec"].InnerText));
                }
                if (xn.Attributes["rowspan"] != null)
                {
                    rowspan = Int32.Parse(xn.Attributes["rowspan"].InnerText);
                }
                if (xn.Attributes["params"] != null)
                {
                    parametros = Parent.Window.config.parse(xn.Attributes["params"].InnerText);
                }


                // The size comes from ImageLoading first. Only when that gives Size.Empty is the
                // file opened as a Bitmap, just to read its dimensions; if that fails too, sz
                // stays empty.
                Size sz = Util.ImageLoading.getImageSize(path);
                
                if (sz == Size.Empty)
                {

                    try
                    {
                        bm = new Bitmap(System.IO.Path.GetFullPath(path));
                        sz = new Size(bm.Width, bm.Height);
                    }
                    catch (System.Exception)
                    {

                    }

                }

                    if (xn.Attributes["height"] != null)
                    {
                        // The height attribute is scaled by VGACompat, and the width follows the
                        // image's aspect ratio. For example, height 40 with VGACompat 2 gives 80,
                        // and a 100x50 image has ratio 2, so the width is 160.
                        this.Height = Parent.Window.config.VGACompat * Int32.Parse(xn.Attributes["height"].InnerText);
                        float proporcion = (float)sz.Width / (float)sz.Height;
                        this.Width = (int)(this.Height * proporcion);
                    }
                    if (xn.Attributes["name"] != null)
                    {
                        this.Name = xn.Attributes["name"].InnerText;
                    }
                    // The skin margin is added on both sides, so with a margin of 4 the 160x80
                    // example becomes 168 wide and 88 high.
                    Height = Height + 2 * Parent.Skin.buttonbackmargin;
                    Width = Width + 2 * Parent.Skin.buttonbackmargin;
                    // The bitmap opened here was only used to measure the image.
                    if (bm != null) { bm.Dispose(); }
                    ThrottleLibrary.Util.ImageLoading.addLoad(this);


            }
            catch (Exception ee)
            {
                // Any failure reading the attributes is logged, and the component keeps whatever
                // values had been set before the failure.
                Debug.WriteLine("" + ee, "Exception");

            }

            

            
        }
        public override bool GetStatus()
        {
            // With showselectedpage on, a button whose exec is :page reads as active when the
            // selected page's name equals its params.
            if(action!=null && action.Equals(":page") && Parent.Window.config.showselectedpage && Parent.Window.paginasel!=null){

                return Parent.Window.paginasel.name.Equals(parametros);
            }
            else
            return base.GetStatus();
        }
        public override void PaintDirect(int X, int Y, int Width, int Height, Util.GraphicsWrapper g) {

            System.Drawing.Graphics gr = g.g;
            // Locking the shared Graphics keeps this drawing from interleaving with other threads
            // that paint through the same object.
            lock (gr)
            {
                IntPtr hdc = IntPtr.Zero;
                try
                {
                    hdc = g.GetHdc();
                    Rectangle dest = new Rectangle(X, Y, X + Width, Y + Height);

                   
                    // GDI+ draws nothing while the handle is out, so it is given back first.
                    g.ReleaseHdc();
                    if (this.bm != null)
                    {
                        lock (bm)
                        {
                          
                            // This copies the region of bm at plocation, starting past the margin,
                            // into the requested rectangle, and DrawImage scales it to fit.
                            dest = new Rectangle(X, Y, Width, Height);
                            Rectangle src = new Rectangle(this.plocation.X + Parent.Skin.buttonbackmargin,
                                            this.plocation.Y + Parent.Skin.buttonbackmargin,
                                             this.Width - Parent.Skin.buttonbackmargin,
                                             this.Height - Parent.Skin.buttonbackmargin);

                           

                            g.g.DrawImage(
                            this.bm,
                            dest,
                            src,
                            GraphicsUnit.Pixel);
                        }

                    }

                }
                catch (Exception e1)
                {
                    Debug.WriteLine("" + e1, "Exception");
                }
            }
        }

        public override void Paint(int xoffset, int yoffset, Util.GraphicsWrapper g, bool fillback)
        {
            if (fillback) { paintBackGround(xoffset, yoffset, g); }
            base.Paint(xoffset, yoffset,g,fillback);


            // A pressed button draws its image 3 pixels further right and down, and 3 pixels
            // smaller.
            int off = this.GetStatus() ? 3 : 0;
            int tx = X + xoffset;
            int ty = Y + yoffset;
            System.Drawing.Graphics gr = g.g;
            lock (gr)
            {
                IntPtr hdc = IntPtr.Zero;
                try
                {
                    hdc = g.GetHdc();
                    Rectangle dest = new Rectangle(tx, ty, tx + Width, ty + Height);
                    if (Parent.Skin.buttonback != null)
                    {
                        lock (Parent.Skin.buttonback)
                        {
                            Parent.Skin.buttonback.Draw(hdc, tx, ty, Width, Height);
                        }
                    }

                    int companypos = 0;

                    if (this.bm != null)
                    {
                        lock (bm)
                        {
                            // For example, with tx 10, margin 4, off 3 and Width 88, the image
                            // starts at x 17 and is 77 wide.
                            dest = new Rectangle(tx + off + Parent.Skin.buttonbackmargin + companypos, ty + off + Parent.Skin.buttonbackmargin, -off - 2 * Parent.Skin.buttonbackmargin + Width + companypos, -off - 2 * Parent.Skin.buttonbackmargin + Height);
                            Rectangle src = new Rectangle(this.plocation.X + Parent.Skin.buttonbackmargin,
                                            this.plocation.Y + Parent.Skin.buttonbackmargin,
                                             this.Width - 2 * Parent.Skin.buttonbackmargin,
                                             this.Height - 2 * Parent.Skin.buttonbackmargin);


                            // GDI+ draws nothing while the handle is out, so it is given back first.
                            g.ReleaseHdc();
                            g.g.DrawImage(
                            this.bm,
                            dest,
                            src,
                            GraphicsUnit.Pixel);
                            // Returning here skips the loading caption.
                            return;
                        }
                    }
                    g.ReleaseHdc();
                    // While no bitmap has been set, the name is drawn centred with a loading note.
                    string txt = Name + "\nloading...";
                    gr.MeasureString(txt, new Font(Parent.Skin.icontextfont.Name, 8, FontStyle.Regular));
                    RectangleF rs = new RectangleF(tx, ty, Width, Height);
                    StringFormat flags = new StringFormat();
                    flags.Alignment = StringAlignment.Center;
                    gr.DrawString(txt, new Font(Parent.Skin.icontextfont.Name, 8, FontStyle.Regular), new SolidBrush(Parent.Skin.icontextColor), rs, flags);
                }
                catch (Exception e1)
                {
                    Debug.WriteLine("" + e1, "Exception on Image");

                }

            }
        }

        public override void Click(Point point, ThrottleWindow mf)
        {
        
            // Without an exec attribute, a click does nothing.
            if (action != null)
            {
                Thread th = new Thread(new ThreadStart(this.run));
                // The thread is recorded before it starts, so its removal at the end of run cannot
                // come before the add.
                lock (mf.openthreads) mf.openthreads.Add(th);
                th.Start();


            }
        }

        public override void RegisterImageCopy(Bitmap img,Point p)
        {
            if (this.bm != null)
            {

                // This happens only when a bitmap is already held. Dispose frees the old bitmap,
                // sets disposed and runs base.Dispose before the new image is stored.
                this.Dispose();
                this.bm = img;
                // plocation is where this image sits inside img; both paint methods add the margin
                // to it to find the source rectangle.
                this.plocation = p;
            }
            
         

        }


        private void run()
        {
            try
            {
                // A failed start is logged, and the thread still removes itself from the list
                // afterwards.
                System.Diagnostics.Process.Start(action, parametros);
            }
            catch (Exception e)
            {
                Debug.WriteLine("" + e, "Exception");
            }
            lock (this.Parent.Window.openthreads) this.Parent.Window.openthreads.Remove(Thread.CurrentThread);

        }

        public override void freeResources()
        {
         
        }

        public override void loadResources()
        {
          
        }
    }
}
