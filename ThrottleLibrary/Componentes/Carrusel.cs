/*
 * Builds a horizontally scrolling strip of child components from an XML node, paints it onto the
 * window's shared buffer, and animates its scroll offset on background threads. The constructor
 * parses CarruselInfo, builds the children and groups, then load sizes the inner content area and
 * places it; PaintComponents with no arguments decides whether to render the whole inner area into
 * a private backbuffer bitmap, which PrivatePaint later copies slice by slice. Horizontal
 * placement is split into a committed PositionX and a transient ScrollX, which FixScrolling folds
 * together; wide strips wrap around, so painting, hit testing and GetAbsolutePosition shift by
 * InnerWidth to reach the copy in view. D-pad moves pick a child by row and column and start
 * threadGoSelected, while goToInit, goPage and the Auto-mode thread move the same offsets; these
 * paths coordinate through the going, onewaitting, keyready and threadgo fields, and their threads
 * are registered in the window's openthreads list.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Xml;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using ThrottleLibrary.Componentes.Info;
using ThrottleLibrary.Util;
using ThrottleLibrary.Util.Images;
using ThrottleLibrary.Componentes.Events;
using ThrottleLibrary.Componentes.Grupos;
using System.Collections.Generic;

namespace ThrottleLibrary.Componentes
{
	/// <summary>
	/// Public fields such as going, onewaitting, keyready, threadgo and selComponente are read and
	/// written by the UI thread and the animation threads; locks are taken on this instance, on
	/// g.g, on the bitmaps, on updatedComponents and on tw.openthreads.
	/// </summary>
	public class Carrusel : Model.Container, ICarrusel, IDisposable
	{
		/// <summary>
		/// Width of the whole content strip, which may exceed the visible Width; horizontal
		/// centring throughout uses (Width - InnerWidth) / 2, which is negative when the strip is
		/// wider than the carrusel.
		/// </summary>
		private int innerWidth = 0;

		public int InnerWidth
		{
			get { return innerWidth; }
			set { innerWidth = value; }
		}

		/// <summary>
		/// Height of the whole content area; load raises it to at least Height, so the vertical
		/// scroll range Height - InnerHeight is never positive.
		/// </summary>
		private int innerHeight = 0;
		/// <summary>
		/// Settings parsed from the XML node; most members read it, so the constructor creates it
		/// before the first Width assignment, whose setter calls Scrollable().
		/// </summary>
		private CarruselInfo ci;

        public TRANSPARENCYMODE transparency
        {
            get { return ci.transparency; }
        }

		public int InnerHeight
		{
			get { return innerHeight; }
			set { innerHeight = value; }
		}


        public override int Width
        {
            get
            {
                // A carrusel registered as its own parent reports the primary screen width instead
                // of its stored width.
                if ((Parent == this))
                {
                    return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                }
                return base.Width;
            }
            set
            {
                // A carrusel that does not scroll keeps its inner width equal to its visible
                // width; a scrollable one keeps the wider inner width that load computed.
                if (!(Scrollable()))
                {
                    this.InnerWidth = value;
                }

                base.Width = value;
            }
        }

		private ListenerPool lp;
        public override ListenerPool ListenerPool
        {
            get { return lp; }
        }

        public ThrottleWindow tw;
        public Model.IBufferedContainer parent;
        private Hashtable htComps = new Hashtable();
        public List<AbsComponente> changing = new List<AbsComponente>();
        /// <summary>
        /// Source of the tokens that let threadOSD tell whether a newer OSD has replaced the one it
        /// is timing.
        /// </summary>
        private Random rndgen = new Random();

        public override ThrottleWindow Window
        {
            get { return tw; }
        }

        public SCROLLINGMODE ScrollingMode
        {
            get { return ci.scrollingmode; }
        }

        public Color BackColor
        {
            get { return ci.backcolor; }
        }

		public void addParent(ThrottleWindow tw,Model.IBufferedContainer parent)
		{
			this.parent = parent;
			this.tw = tw;
		}

        /// <summary>
        /// Committed horizontal offset, measured so that (Width - InnerWidth) / 2 + PositionX is
        /// the strip's left edge relative to the carrusel; load and ResetPosition set it to -(Width
        /// - InnerWidth) / 2, which puts that edge at 0, and SetPosition keeps it normalized
        /// through GrantPosition.
        /// </summary>
        private int PositionX;

        private int positionY;

        /// <summary>
        /// Reads include the transient ScrollY, so passing PositionY back into SetPosition, as
        /// FixScrolling does, folds the vertical scroll into the stored value.
        /// </summary>
        public int PositionY
        {
            get { return positionY + ScrollY; }
            set { positionY = value; }
        }

        /// <summary>
        /// Transient drag or animation offset added on top of PositionX; SetScroll only changes it
        /// when the strip is wider than the carrusel, and FixScrolling commits it and resets it to
        /// 0.
        /// </summary>
        public int ScrollX = 0;

        private int scrollY = 0;

        public int ScrollY
        {
            get { return scrollY; }
            // Clamps so that positionY + scrollY stays between Height - InnerHeight and 0. With
            // positionY 0, Height 100 and InnerHeight 300, a value of 50 becomes 0, -250 becomes
            // -200, and -120 is kept.
            set
            {
                if ((value + positionY) > 0)
                {
                    scrollY = -positionY;
                }
                else if ((value + positionY - Height) < -InnerHeight)
                {
                    scrollY = (-InnerHeight + Height) - positionY;
                }
                else
                {
                    scrollY = value;
                }
            }
        }

        /// <summary>
        /// Child last chosen by selectComponent or DPadMove; the private Paint sets it back to null
        /// at the start of every paint of a visible carrusel.
        /// </summary>
        public AbsComponente selComponente;
        /// <summary>
        /// Copy of the XML node that Reload rebuilds from; the constructor stores it only when the
        /// node produced groups.
        /// </summary>
        private System.Xml.XmlNode xn;

        public override bool AdvancedEvents
        {
            get { return ci.AdvancedEvents; }
        }

		/// <summary>
		/// Converts a child's inner position to screen coordinates. Y adds the carrusel top and
		/// PositionY, which already includes ScrollY; X adds the centring offset and the carrusel
		/// left. For a strip wider than the carrusel it also adds PositionX + ScrollX and moves the
		/// result by one InnerWidth when it lands outside the view, so the copy nearest the
		/// viewport is reported.
		/// </summary>
		public override Point GetAbsolutePosition(AbsComponente ic)
		{
            if (ic == null)
            {
                return Point.Empty;
            }

            Point toret = new Point();

            toret.Y = ic.Y + getPosition().Y + PositionY;
            toret.X = ic.X + (Width - InnerWidth) / 2 + getPosition().X;
		    // Example: Width 240, InnerWidth 600, PositionX 180, ScrollX 0, carrusel at x 0, child
		    // at X 580 width 40: 580 - 180 = 400, plus 180 gives 580, which is past Width, so 580
		    // - 600 = -20 and the child straddles the left edge just before the head of the strip.
		    if(InnerWidth > Width){
  		        toret.X += PositionX + ScrollX;
		        if(toret.X < -ic.Width){
		            toret.X += InnerWidth;
		        }else if(toret.X > Width){
		            toret.X -= InnerWidth;
		        }
			}
			return toret;
		}
		/// <summary>
		/// Bitmap of the whole inner area, InnerWidth by InnerHeight, in inner coordinates; built
		/// by PaintComponents(), patched by UpdateBackBuffer and copied out by PrivatePaint. It is
		/// null until built, after freeResources, and for carrusels that do not backbuffer.
		/// </summary>
		private Bitmap backbuffer = null;
		/// <summary>
		/// Set from outside through setScrolling; ReleaseAll by default repaints only while it is
		/// false, AutoScrolling does nothing while it is true, and threadOSD passes its inverse as
		/// the transparency flag.
		/// </summary>
		private bool scrolling = false;
		//OSD del carrusel.
		private string OSD = null;
		/// <summary>
		/// Set by addOSD and cleared by PaintOSD, so the OSD band is drawn only by the first paint
		/// after addOSD.
		/// </summary>
		private bool OSDflag = false;
		private double osdtoken = 0;
		private System.Threading.Thread thrOSD = null;
		/// <summary>
		/// Chosen by PaintComponents(): true for a scrollable carrusel whose transparency mode is
		/// not True; it decides between blitting the private bitmap and painting the children
		/// directly.
		/// </summary>
		private bool backbuffering = false;

        /// <summary>
        /// Returns the shared buffer of the parent container or the window, not this carrusel's
        /// private backbuffer field; paints are composed there and then copied to the screen.
        /// </summary>
        public override Bitmap getBackBuffer(bool paint)
        {
            if (parent != null)
                return parent.getBackBuffer(paint);
            return tw.getBackBuffer(paint);
        }

		public void setScrolling(bool flag)
		{
			scrolling = flag;
		}

        /// <summary>
        /// A skin given in this carrusel's own XML takes precedence over the window skin.
        /// </summary>
        public override Util.Skin Skin
        {
            get
            {
                if (ci.skin != null)
                {
                    return ci.skin;
                }
                return tw.GetSkin();
            }
        }

        /// <summary>
        /// Children and groups are disposed before the lists are dropped; in Auto mode the scroll
        /// thread is aborted, which is what ends AutoScrolling's endless loop, and then it is taken
        /// off the window's thread list.
        /// </summary>
        public override void Dispose()
        {
            foreach (IGrupo g in this.Groups)
            {
                g.Dispose();
            }
            foreach (AbsComponente ic in this.Componentes)
            {
                ic.Dispose();
            }

            if (backbuffer != null)
            {
                backbuffer.Dispose();
            }

            if (ci.scrollingmode == ThrottleLibrary.Componentes.Info.SCROLLINGMODE.Auto)
            {
                this.AutoScrollThread.Abort();
                lock (tw.openthreads) tw.openthreads.Remove(this.AutoScrollThread);
            }

            this.lp = null;
            this.Componentes = null;
            this.Groups = null;
            this.xn = null;
            base.Dispose();
        }

        /// <summary>
        /// Frees only the private bitmap; loadResources rebuilds it.
        /// </summary>
        public override void freeResources()
        {
            if (backbuffer != null)
            {
                backbuffer.Dispose();
                backbuffer = null;
            }
            base.freeResources();
        }

        /// <summary>
        /// base.loadResources runs under the same lock on this that PaintComponents() holds while
        /// it swaps the bitmap; a freed bitmap is rebuilt on a separate thread, so the caller does
        /// not wait for the full render.
        /// </summary>
        public override void loadResources()
        {
            lock (this)
            {
                base.loadResources();
            }

            if (backbuffer == null)
            {
                Thread th = new Thread(new System.Threading.ThreadStart(this.PaintComponents));
                th.Start();
            }
        }

		/// <summary>
		/// Keeps the current OSD up for tw.config.osdtimeout milliseconds. Each run draws a fresh
		/// random token and only clears and repaints if the token is still its own when it wakes,
		/// so a later addOSD extends the display: with runs starting at 0 s (token A) and 1 s
		/// (token B), the first one wakes to find B and leaves the OSD alone. The repaint happens
		/// only while the carrusel is on the selected page and painting is allowed.
		/// </summary>
		public void threadOSD()
		{
			try{
				Thread th = thrOSD;
				lock (tw.openthreads) tw.openthreads.Add(th);
				osdtoken = rndgen.NextDouble();
				double mytoken = osdtoken;
                System.Threading.Thread.Sleep(tw.config.osdtimeout);
				lock (tw.openthreads) tw.openthreads.Remove(th);
				if(osdtoken == mytoken && OSD != null){
					clearOSD();
					Util.GraphicsWrapper g = tw.GetGraphics();
					if(tw.paginasel.Contains(this)){
						if(tw.PaintingAllowed()){
							lock(g.g)
							{
								Paint(g,!scrolling,true);
							}
						}
					}
				}
			}catch(Exception e){
				Debug.WriteLine("" + e, "Exception");
			}
		}

		/// <summary>
		/// The text is stored even when null or blank, but only non-blank text sets OSDflag and
		/// starts the timer thread; PrivatePaint also skips blank text.
		/// </summary>
		public void addOSD(string osd)
		{
			OSD = osd;
            if (osd != null && osd.Trim().Length != 0)
            {
                OSDflag = true;
            }
            else
            {
                return;
            }
			Thread th = new Thread(new System.Threading.ThreadStart(threadOSD));
			th.Start();
		}

		public void clearOSD()
		{
			OSD = null;
			OSDflag = false;
		}

		public string getOSD()
		{
			return OSD;
		}

		public override void Paint(Util.GraphicsWrapper g, bool trasparent, bool backbuffer)
		{
			Paint(g,trasparent,backbuffer,true);
		}

		/// <summary>
		/// The band height is the measured text height scaled by VGACompat, and the band spans the
		/// carrusel width at Y. After drawing, the band is cut out of the clip so children painted
		/// later in the same PrivatePaint call do not cover it; the flag is cleared whether or not
		/// it was set.
		/// </summary>
		public void PaintOSD(Util.GraphicsWrapper g)
		{
			int osdH = tw.config.VGACompat * (int)g.g.MeasureString(OSD,Skin.OSDTextFont).Height;
			if(OSDflag){
				g.g.FillRectangle(new SolidBrush(tw.GetSkin().OSDBackColor),0,Y,Width,osdH);
				g.g.DrawString(OSD,tw.GetSkin().OSDTextFont,new SolidBrush(tw.GetSkin().OSDTextColor),0,Y);
				//OSD paint clipping
				System.Drawing.Region r = g.g.Clip;
				r.Exclude(new Rectangle(0,Y,Width,osdH));
				g.g.Clip = r;
			}
			OSDflag = false;
		}

		/// <summary>
		/// Picks the background brush: the row brush when the skin is not transparent; for an
		/// opaque backbuffered paint in Fake mode with a fake colour set, a solid brush in that
		/// colour, which PrivatePaint later keys out; the row brush for other opaque backbuffered
		/// paints; and the window skin background otherwise. Callers dispose the returned brush.
		/// </summary>
		private Brush GetBackGround(bool trasparent)
		{
            Brush b = Skin.rowbackground;
            if (!Skin.trasparency)
            {
                return b;
            }
            if (backbuffering && !trasparent)
            {
                if ((ci.transparency == TRANSPARENCYMODE.Fake) && tw.config.fakecolor != Color.Transparent)
                {
                    b.Dispose();
                    return new SolidBrush(this.tw.config.fakecolor);
                }
            }

            if ((b != null) && backbuffering && !trasparent)
            {
                return b;
            }
            b.Dispose();
            return tw.GetSkin().background;
		}

		/// <summary>
		/// Screen rectangle of the carrusel: its own X and Y when it is its own parent, otherwise
		/// the position its parent reports for it, with the current Width and Height.
		/// </summary>
		private Rectangle getPosition()
		{
			int Top = Y;
			int Left = X;
			if(Parent != this){
				Point p = Parent.GetAbsolutePosition(this);
				Top = p.Y;
				Left = Parent.GetAbsolutePosition(this).X;
			}
			return new Rectangle(Left,Top,Width,Height);
		}

        /// <summary>
        /// Paints transparently and without the buffer request, under the lock on the Graphics
        /// object, then releases the device context.
        /// </summary>
        public override void Paint(int xoffset, int yoffset, Util.GraphicsWrapper g, bool fillback)
        {
            lock (g.g)
            {
                Paint(g, true, false);
                g.ReleaseHdc();
            }
        }

		/// <summary>
		/// Without the buffer request, the carrusel is drawn straight onto g when it does not
		/// backbuffer, when the paint is transparent, or when its private bitmap exists. Every
		/// other case, including every request with backbuffer true, draws into the shared buffer
		/// with g's clip and then copies the carrusel rectangle to g, but only when it is on the
		/// selected page or is the footer, and painting is allowed or it is the selected carrusel.
		/// </summary>
		private void Paint(Util.GraphicsWrapper g, bool trasparent, bool backbuffer,bool withOSD)
		{
			if(!Visible)
				return;
			selComponente = null;
			if(!backbuffer)
			{
				if(!backbuffering || trasparent || this.backbuffer!= null)
				{
					PrivatePaint(g,trasparent,withOSD);
					return;
				}
			}
			Bitmap bmp = this.getBackBuffer(false);
			if(bmp != null)
			{
				lock(g.g)
				{
					lock(bmp)
					{
						Rectangle r = getPosition();
                        Graphics gr = System.Drawing.Graphics.FromImage(bmp);
                        gr.Clip = g.g.Clip;
                        Util.GraphicsWrapper cg = new GraphicsWrapper(gr);
						PrivatePaint(cg,trasparent,withOSD);
                        if (this.isVisible())
                        {
                            if (tw.PaintingAllowed() || tw.getCarruselSeleccionado() == this)
                            {
                                g.g.DrawImage(bmp, getPosition(), getPosition(), GraphicsUnit.Pixel);
                            }
                        }
                        cg.ReleaseHdc();
                        gr.Dispose();
					}
				}
			}else{
				// With no shared buffer available, the carrusel paints straight onto g.
				this.PrivatePaint(g,trasparent,withOSD);
			}
		}

		public void fillBackground(Util.GraphicsWrapper g)
		{
			fillBackground(g,false);
		}

		private AbsComponente highlighted = null;
		public void SetHighligth(AbsComponente ic)
		{
			highlighted = ic;
			return;
		}

		/// <summary>
		/// Bounds in the carrusel's own X and Y, not the parent-relative screen position that
		/// getPosition returns.
		/// </summary>
		public System.Collections.Generic.List<Rectangle> GetBounds()
		{
			System.Collections.Generic.List<Rectangle> toret = new System.Collections.Generic.List<Rectangle>();
			toret.Add(new Rectangle(X,Y,Width,Height));
            return toret;
		}

        /// <summary>
        /// Fills the background on g in screen coordinates. In the opaque cases the brush covers
        /// only the centred band min(InnerWidth, Width) wide, painted into a bitmap reduced by
        /// VGACompat and stretched back: with width 240, Height 60 and VGACompat 2 the bitmap is
        /// 120 by 30 and is drawn into a 240 by 60 region. Otherwise the brush fills the whole
        /// rectangle. A skin row image, if any, is then drawn over the full rectangle through a
        /// device context.
        /// </summary>
        public override void fillBackground(Util.GraphicsWrapper g, bool trasparent)
        {
            int Top = getPosition().Y;
            Rectangle r = getPosition();
            Rectangle region = new Rectangle(r.X, Top, this.Width, this.Height);

            Brush b = GetBackGround(trasparent);
            lock (g.g)
            {
                if (b != null)
                {
                    if (!Skin.trasparency || (Skin.trasparency && backbuffering && !trasparent))
                    {
                        int width = Math.Min(InnerWidth, Width);
                        Rectangle pos = getPosition();
                        region = new Rectangle(pos.X + (Width - width) / 2, Top, width, Height);

                        Bitmap background = new Bitmap(width / tw.config.VGACompat, Height / tw.config.VGACompat);
                        try
                        {
                            Graphics bg = Graphics.FromImage(background);
                            bg.FillRectangle(b, new Rectangle(0, 0, width / tw.config.VGACompat, Height / tw.config.VGACompat));
                            Rectangle rsource = new Rectangle(0, 0, width / tw.config.VGACompat, Height / tw.config.VGACompat);
                            g.g.DrawImage(background, region, rsource, GraphicsUnit.Pixel);
                            bg.Dispose();

                        }
                        catch (Exception e)
                        {
                            System.Diagnostics.Debug.WriteLine("" + e);
                        }
                        finally
                        {
                            background.Dispose();
                        }
                    }
                    else
                    {

                        g.g.FillRectangle(b, region);
                    }
                    b.Dispose();
                }
                if (Skin.rowbackimage != null)
                {

                    Rectangle rotaterect = new Rectangle(this.getPosition().X, Top, this.getPosition().X + this.Width, Top + this.Height);

                    lock (Skin.rowbackimage)
                    {
                        lock (g.g)
                        {
                            // The row image draws through a raw device context, so the image is
                            // locked and the context is released even when drawing throws.
                            IntPtr hdc = g.GetHdc();
                            try
                            {
                                Skin.rowbackimage.Draw(hdc, getPosition().X, Top, this.Width, this.Height);
                            }
                            catch (Exception e)
                            {
                                System.Diagnostics.Debug.WriteLine("" + e, "Exception");
                            }
                            g.ReleaseHdc();
                        }
                    }
                }
            }
            return;
        }

		/// <summary>
		/// Paints the carrusel onto g inside its own rectangle. The clip is intersected with that
		/// rectangle and restored from a saved copy afterwards, even when painting throws. The OSD
		/// band is drawn first so that its clip exclusion protects it. A carrusel that does not
		/// scroll fills its background, draws the optional top line and paints the children with
		/// the centring offset; a scrollable one either copies a slice of the private bitmap or
		/// paints the children directly, with a second copy for wrap-around.
		/// </summary>
		private void PrivatePaint(Util.GraphicsWrapper g,bool trasparent,bool withOSD)
		{
            try
            {
                if (!Visible)
                    return;
                lock (g.g)
                {
                    Region oldregion = g.g.Clip.Clone();
                    try
                    {
                        int Top = getPosition().Y;
                        int width = Width;
                        Region r = g.g.Clip;
                        r.Intersect(new Rectangle(getPosition().X, Top, Width, Height));
                        g.g.Clip = r;
                        // Recorded for ReleaseAll, which skips its full repaint when nothing is
                        // selected and the last paint was already transparent.
                        lastpaintedwithbackground = trasparent;
                        ImageAttributes attr = new ImageAttributes();
                        try
                        {
                            if (OSD != null)
                            {
                                if (OSD.Trim().Length != 0)
                                {
                                    if (withOSD)
                                    {
                                        PaintOSD(g);
                                    }
                                }
                            }
                            if (!this.Scrollable())
                            {
                                this.fillBackground(g);
                                if (Skin.paintline)
                                {
                                    g.g.DrawLine(new Pen(tw.GetSkin().lineColor), 0, Top, width, Top);
                                }
                                this.PaintComponents(getPosition().X + (width - this.InnerWidth) / 2, Top, g);
                            }
                            else
                            {
                                // Local ScrollX and X shadow the field and property: ScrollX is
                                // the strip's left edge relative to the carrusel, the same sum
                                // GetLocX returns. A strip narrower than the carrusel is centred
                                // instead and gets no offset.
                                int ScrollX = (width - this.InnerWidth) / 2 + this.PositionX + this.ScrollX;
                                int X = getPosition().X;
                                if (width > this.InnerWidth)
                                {
                                    X += (width - this.InnerWidth) / 2;
                                    ScrollX = 0;
                                }
                                lock (this)
                                {
                                    if (backbuffering && !trasparent && backbuffer != null)//si el componente es transparente no puede ser paintado con el backbuffer.
                                    {

                                        Region R = RegionComponents();

                                        // Chapucilla para que no aparezcan recuadros del Carrusel
                                        if(ci.transparency == TRANSPARENCYMODE.Fake){
                                            // Picks the colour treated as transparent when
                                            // blitting: the fake colour when one is configured,
                                            // else the skin row colour, matching the colour
                                            // FillBackbufferBackground used, so the bitmap's
                                            // background pixels let the freshly filled background
                                            // show.
                                            if (backbuffering && !trasparent && ci.transparency == TRANSPARENCYMODE.Fake && tw.config.fakecolor != Color.Transparent)
                                            {
                                                attr.SetColorKey(tw.config.fakecolor, tw.config.fakecolor);
                                            }
                                            else
                                            {
                                                attr.SetColorKey(Skin.RowBackColor, Skin.RowBackColor);
                                            }
                                            // The background is filled across the carrusel first,
                                            // then the clip is narrowed to the union of child
                                            // bounds so the blit below only touches child areas.
                                            g.g.Clip = new Region(this.getPosition());
                                            g.g.Clip.Xor(R);
                                            try
                                            {
                                                fillBackground(g, true);
                                            }
                                            catch (Exception e)
                                            {
                                                System.Diagnostics.Debug.WriteLine("" + e, "Exception");
                                            }
                                            g.g.Clip = R;
                                        }
                                        lock (backbuffer)
                                        {
                                            // The source x is -ScrollX: for Width 240, InnerWidth
                                            // 600 and a left edge of 50, the source starts at -50
                                            // and leaves a 50-pixel gap at the left, which the
                                            // second draw fills from source x 550, the tail of the
                                            // strip. The source y of -PositionY follows the
                                            // vertical scroll.
                                            g.g.DrawImage(backbuffer, new Rectangle(X, Top, Width, Height), -ScrollX, -PositionY, Width, Height, GraphicsUnit.Pixel, attr);
                                            // Direct mode never wraps; the other modes repeat the
                                            // strip whenever it is wider than the carrusel, on
                                            // whichever side a gap has opened.
                                            if ((ci.scrollingmode != ThrottleLibrary.Componentes.Info.SCROLLINGMODE.Direct) && this.InnerWidth > Width)
                                            {
                                                if (ScrollX > 0)
                                                {
                                                    g.g.DrawImage(backbuffer, new Rectangle(X, Top, Width, Height), InnerWidth - ScrollX, -PositionY, Width, Height, GraphicsUnit.Pixel, attr);
                                                }
                                                else if ((ScrollX + this.InnerWidth) < width)
                                                {
                                                    g.g.DrawImage(backbuffer, new Rectangle(X, Top, Width, Height), -this.InnerWidth - ScrollX, -PositionY, Width, Height, GraphicsUnit.Pixel, attr);
                                                }
                                            }
                                        }
                                        g.g.ResetClip();
                                    }
                                    else
                                    {
                                        // The carrusel rectangle in screen coordinates, used as
                                        // the bounds that children must meet to be painted.
                                        Rectangle rsource = new Rectangle(X, Top, Width, Height);
                                        try
                                        {
                                            fillBackground(g, true);
                                        }
                                        catch (Exception e)
                                        {
                                            System.Diagnostics.Debug.WriteLine("" + e, "Exception");
                                        }
                                        g.ReleaseHdc();
                                        if (ci.scrollingmode == ThrottleLibrary.Componentes.Info.SCROLLINGMODE.Direct && this.InnerWidth <= width)
                                        {
                                            ScrollX += (width - this.InnerWidth) / 2;
                                        }
  
                                        // The region of the bounds left uncovered by children is
                                        // returned by the call and disposed here.
                                        this.PaintComponents(ScrollX + X, Top + PositionY, g, rsource).Dispose();
                                        if ((ci.scrollingmode != ThrottleLibrary.Componentes.Info.SCROLLINGMODE.Direct) && this.InnerWidth > Width)
                                        {
                                            if (ScrollX > 0)
                                            {
                                                this.PaintComponents(ScrollX - this.InnerWidth + X, Top + PositionY, g, rsource).Dispose();
                                            }
                                            else if ((ScrollX + this.InnerWidth) < width)
                                            {
                                                this.PaintComponents(this.InnerWidth + ScrollX + X, Top + PositionY, g, rsource).Dispose();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            System.Diagnostics.Debug.WriteLine("" + e, "Exception");
                        }
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Debug.WriteLine("" + e, "Exception");
                    }
                    g.g.Clip = oldregion;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("" + e, "Exception");
            }
            return;
		}


		public void SetPosition(int PositionX,int PositionY)
		{
            // In Direct mode a strip narrower than the carrusel stays centred and ignores position
            // changes.
            if ((ci.scrollingmode == ThrottleLibrary.Componentes.Info.SCROLLINGMODE.Direct) && InnerWidth < Width)
				return;
			this.PositionX = GrantPosition(PositionX);
			this.PositionY = PositionY;
		}

		/// <summary>
		/// Puts the strip's left edge at the carrusel's left edge, returns to the top and clears
		/// both scroll offsets.
		/// </summary>
		public void ResetPosition()
		{
			PositionX = -(Width-InnerWidth)/2;
			PositionY = 0;
			SetScroll(0,0);
		}

		/// <summary>
		/// Limits a scroll delta. In Direct mode the strip's left edge, (Width - InnerWidth) / 2 +
		/// PositionX + diff, must stay between Width - InnerWidth and 0, and a delta past either
		/// end is replaced by the one that lands exactly on it. Example: Width 240, InnerWidth 600,
		/// PositionX 180 (edge at 0): diff 30 gives 0, diff -400 gives -360, and diff -100 is kept.
		/// The other modes wrap instead and return diff unchanged.
		/// </summary>
		public int GrantScroll(int diff)
		{
            if (ci.scrollingmode == ThrottleLibrary.Componentes.Info.SCROLLINGMODE.Direct)
			{
				int left = (Width-InnerWidth)/2 + PositionX + diff;
				if( left > 0)
				{
					return -(Width-InnerWidth)/2-PositionX;
				}
				else if(left < (Width-InnerWidth))
				{
					return (Width-InnerWidth)/2-PositionX;
				}
			}
			return diff;
		}

        /// <summary>
        /// Normalizes an absolute position. Direct mode first clamps it, as GrantScroll does, to
        /// between (Width - InnerWidth) / 2 and -(Width - InnerWidth) / 2. Every mode then moves it
        /// by one InnerWidth when it reaches or passes half of InnerWidth in either direction: with
        /// InnerWidth 600, 350 becomes -250, -320 becomes 280, and 180 is kept.
        /// </summary>
        public int GrantPosition(int Position)
        {
            if (ci.scrollingmode == ThrottleLibrary.Componentes.Info.SCROLLINGMODE.Direct)
            {
                int left = (Width - InnerWidth) / 2 + Position;
                if (left > 0)
                {
                    Position = -(Width - InnerWidth) / 2;
                }
                else if (left < (Width - InnerWidth))
                {
                    Position = (Width - InnerWidth) / 2;
                }
            }


            if (Position <= -InnerWidth / 2)
            {
                Position += InnerWidth;
            }
            else if (Position >= InnerWidth / 2)
            {
                Position -= InnerWidth;
            }
            return Position;
        }

        /// <summary>
        /// Sets rather than adds: both values are offsets from the committed position. ScrollX
        /// changes only for a strip wider than the carrusel, and ScrollY passes through its
        /// clamping setter. Locks this, as PrivatePaint's scrollable branch does.
        /// </summary>
        public void SetScroll(int diffX, int diffY)
        {
            lock (this)
            {
                if (InnerWidth > Width)
                {
                    ScrollX = diffX;
                }
                ScrollY = diffY;
            }
        }

        /// <summary>
        /// PositionX absorbs ScrollX after GrantScroll, and PositionY, whose getter includes
        /// ScrollY, is stored back before both offsets are zeroed. Animations call this before
        /// their first step and after their last, so SetScroll values are always measured from a
        /// fresh committed position.
        /// </summary>
        public void FixScrolling()
        {

            SetPosition(PositionX + GrantScroll(ScrollX), PositionY);
            ScrollX = 0;
            ScrollY = 0;
        }

		public int GetPosition()
		{
			return PositionX;
		}

        public System.Threading.Thread AutoScrollThread;

        private bool lastpaintedwithbackground = false;

		/// <summary>
		/// Auto-mode loop on a lowest-priority thread, started by the constructor and ended by the
		/// abort in Dispose. While the carrusel is not being scrolled and is on the selected page
		/// or is the footer, and painting is allowed and the window listener reports focus, each
		/// pass waits two seconds, moves PositionX 40 pixels to the left and repaints through the
		/// buffer.
		/// </summary>
		public void AutoScrolling()
		{
            System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Lowest;
			try{
				while(true)
				{
					if(!scrolling)
					{
						if(!tw.paginasel.Contains(this))
						{
							if(tw.footer != this)
							continue;
						}
	                    if (tw.PaintingAllowed())
	                    {
	                        if (tw.listener.isFocused())
	                        {
                                Application.DoEvents();
                                Thread.Sleep(2000);
			            		SetPosition(PositionX-40,ScrollY);
			            		Paint(tw.GetGraphics(),true,true);
	                        }
					    }
					}
				}
			}catch(Exception){
			}
		}

        /// <summary>
        /// Guards DPadMove against re-entry; each of its return paths resets it.
        /// </summary>
        public bool processing = false;
        /// <summary>
        /// True while threadGoSelected or threadGoInit is animating; a waiting selection polls
        /// until it is false, and ReleaseAll skips its full repaint while it is set.
        /// </summary>
        public bool going = false;
        /// <summary>
        /// Set while a threadGoSelected call waits for its turn; it turns later callers away and
        /// makes the animation loops stop early.
        /// </summary>
        public bool onewaitting = false;
        /// <summary>
        /// Position recorded by DPadMove before it moves.
        /// </summary>
        public int initpos = 0;
        /// <summary>
        /// The animation thread most recently scheduled; threads compare it with the one they
        /// captured when they started, and Press clears it to cancel a goToInit that has not
        /// started yet.
        /// </summary>
        public Thread threadgo = null;
        /// <summary>
        /// Last D-pad step; a non-zero stepX lets the animations go the shorter way around a
        /// wrapping strip.
        /// </summary>
        private int stepX;
        private int stepY;

        /// <summary>
        /// Children whose area of the private bitmap UpdateBackBuffer must repaint; shared across
        /// threads and locked when added to.
        /// </summary>
        public List<AbsComponente> updatedComponents = new List<AbsComponente>();
        /// <summary>
        /// threadGoSelected waits while this is false.
        /// </summary>
        public bool keyready = true;
        /// <summary>
        /// Children polled for changes by UpdateComponents.
        /// </summary>
        public List<AbsComponente> mustUpdate = new List<AbsComponente>();

        /// <summary>
        /// Order matters: the window and parent are attached first because the ListenerPool and
        /// later steps use tw, ci must exist before the Width setter runs, and the children must
        /// exist before load measures them. The Auto-mode thread is started before load runs.
        /// </summary>
        public Carrusel(int Top,XmlNode xn,ThrottleWindow tw,Model.Container container, Model.IBufferedContainer parent)
            : base(container)
        {
            this.addParent(tw, parent);
            this.lp = new ListenerPool(tw);

            this.backbuffering = false;
            this.ci = new CarruselInfo(xn,this);

            Width = ci.Width;
            rowspan = ci.rowspan;

            // Child nodes are filtered against the window configuration first, so only the nodes
            // that pass become components.
            List<XmlNode> list = FlowStatements.Filter(xn.ChildNodes, tw.config);

            List<IGrupo> oGroups = new List<IGrupo>();

            this.Componentes = Util.Tools.GetComponents(list, this, out oGroups);
            this.Groups = oGroups;
            Y = Top;
            if (ci.scrollingmode == ThrottleLibrary.Componentes.Info.SCROLLINGMODE.Auto)
            {
                //Initiate Scrolling thread...
                AutoScrollThread = new System.Threading.Thread(new System.Threading.ThreadStart(AutoScrolling));
                AutoScrollThread.Start();
                lock (tw.openthreads) tw.openthreads.Add(AutoScrollThread);
            }
            Name = ci.name;
            Visible = ci.Visible;
            this.load(Top, xn);
            if (Groups.Count > 0)
            {
                this.xn = ThrottleWindow.Instance.dummydoc.ImportNode(xn, true);
            }
        }

        /// <summary>
        /// Rebuilds every child and group from the stored XML copy under the lock on this, re-runs
        /// load for the sizes and initial position, rebuilds the private bitmap and repaints
        /// through the buffer.
        /// </summary>
        public override void Reload()
        {
            lock (this)
            {
                foreach (IGrupo g in Groups)
                {
                    g.Dispose();
                }
                foreach (AbsComponente ic in Componentes)
                {
                    ic.Dispose();
                }

                List<XmlNode> list = FlowStatements.Filter(xn.ChildNodes,tw.config);
                List<IGrupo> oGroups = new List<IGrupo>();
                this.Componentes = Util.Tools.GetComponents(list, this, out oGroups);
                this.Groups = oGroups;
                load(Y, xn);
                PaintComponents();
                Paint(tw.GetGraphics(), true, true);
            }

        }

		/// <summary>
		/// Full repaint through the buffer, only while the carrusel is on the selected page or is
		/// the footer and painting is allowed.
		/// </summary>
		public override void Refresh()
		{
			if(tw.paginasel.Contains(this) || tw.footer == this)
			{
				if(tw.PaintingAllowed())
				{
					Paint(tw.GetGraphics(),true,true);
				}
			}
		}

		public override void Refresh(Rectangle rect)
		{
            Refresh(rect, true);
		}

        /// <summary>
        /// Repaints one rectangle given in inner coordinates. A scrollable carrusel or an empty
        /// rectangle falls back to a full Refresh. Otherwise the rectangle is moved to screen
        /// coordinates, the background and children are redrawn into the shared buffer under that
        /// clip, and the rectangle is copied to the screen when the carrusel is shown and painting
        /// is allowed. Exceptions are swallowed and the old clip is restored.
        /// </summary>
        public void Refresh(Rectangle rect,bool updateBackbuffer)
        {
            if (rect == Rectangle.Empty || Scrollable())
            {
                Refresh();
                return;
            }

            Util.GraphicsWrapper g = Window.GetGraphics();

            Rectangle pos = this.getPosition();
            // Example: Width 240, InnerWidth 200, carrusel at x 0, rectangle at inner x 10: 10 +
            // 20 + 0 gives screen x 30.
            rect = new Rectangle(rect.X + (this.Width - this.InnerWidth) / 2 + pos.X, pos.Y + rect.Y, rect.Width, rect.Height);

            lock (g.g)
            {
                Region old = null;
                try
                {
                    old = g.g.Clip.Clone();
                    g.g.Clip = new Region(rect);
                    Image bmp = this.getBackBuffer(false);
                    lock (bmp)
                    {
                        Util.GraphicsWrapper gb = new GraphicsWrapper(Graphics.FromImage(bmp));
                        gb.g.Clip = g.g.Clip;
                        this.fillBackground(gb, true);
                        // With update true, each repainted child is queued in updatedComponents
                        // and the call ends with UpdateBackBuffer.
                        this.PaintComponents(X + (this.Width - this.InnerWidth) / 2, Y, gb, rect, true, false);
                        gb.g.ResetClip();
                        if (tw.paginasel.Contains(this) || tw.footer == this)
                        {
                            if (tw.PaintingAllowed())
                            {
                                g.g.DrawImage(bmp, rect, rect, GraphicsUnit.Pixel);
                            }
                        }
                    }
                }
                catch (Exception){}
                if (old != null)
                {
                    g.g.Clip = old;
                }
            }
        }


		/// <summary>
		/// Sizes the content and places it. Free layout takes InnerHeight as the larger of the
		/// configured height and the lowest child bottom, and InnerWidth as the configured width
		/// or, when that is 0, the rightmost child edge; column and row layouts are delegated to
		/// Layouts.
		/// </summary>
		private void load(int Top,XmlNode xn)
		{
            LAYOUT l = this.ci.Layout;

            if (l == LAYOUT.Free)
            {
                this.InnerHeight = this.ci.Height;
				foreach(AbsComponente ic in Componentes)
				{
					this.InnerHeight = Math.Max(this.InnerHeight,ic.Y+ic.Height);
				}
                if (this.Height == 0)
                {
                    this.Height = this.ci.Height;
                }
                this.InnerWidth = this.ci.Width;
                if (this.InnerWidth == 0)
                {
				    foreach(AbsComponente ic in Componentes)
				    {
					    this.InnerWidth = Math.Max(this.InnerWidth,ic.X+ic.Width);
				    }
                }
			}else if(l==LAYOUT.Cols) {
                Layouts.Col.LocateRowLayoutComponents(this, ci); 
			}else {
                Layouts.Row.LocateRowLayoutComponents(this, ci); 
			}


			// Paged mode rounds InnerWidth up to whole pages: Width 240 and InnerWidth 500 give
			// (500 / 240 + 1) * 240 = 720. Otherwise marginX is added to a strip wider than the
			// carrusel and taken from one that fits.
			if(ci.scrollingmode == ThrottleLibrary.Componentes.Info.SCROLLINGMODE.Paged)
			{
				if(InnerWidth % Width!=0)
				{
					InnerWidth = ((InnerWidth/Width)+1)*Width;
				}
			}
			else if(InnerWidth > Width)
			{
				InnerWidth = InnerWidth+ci.marginX;
			}
			else
			{
				InnerWidth = InnerWidth-ci.marginX;
			}

			// Starts with the strip's left edge at the carrusel's left edge.
			PositionX = -(Width-InnerWidth)/2;
			// A negative Y anchors the carrusel to the bottom of the window.
			if(Y<0)
                Y = tw.GetSize().Y - Height;
			// Height falls back to the content height and then to 1, and InnerHeight is raised to
			// Height so the ScrollY clamp always has a range that is not positive.
			if(Height<=0)
				Height = InnerHeight;
			if(Height <= 0)
			{
				Height = 1;
			}
			if(InnerHeight <= Height)
			{
				InnerHeight = Height;
			}
            // Events are loaded and Load raised last, so handlers see the final geometry.
            this.Events = Event.GetEvents(xn, this.ListenerPool);
            this.Events.RaiseEvent(Event.EventNames.Load, this);
		}

        public void UpdateScreenComponent(AbsComponente ic, Util.GraphicsWrapper g)
        {
            UpdateScreenComponent(ic, g, false);
        }

        /// <summary>
        /// Repaints a single child into the shared buffer and copies it to the screen. Left is the
        /// x offset that, added to the child's X, gives its screen position for the copy in view,
        /// since GetAbsolutePosition includes centring, scroll and wrap. The child paints with the
        /// clip set to its screen bounds intersected with the carrusel rectangle, and nothing is
        /// drawn when they do not meet. The copy to g happens only when the carrusel is shown and
        /// painting is allowed, or when force is set.
        /// </summary>
        public void UpdateScreenComponent(AbsComponente ic, Util.GraphicsWrapper g,bool force)
        {
            try
            {
                Point absoluteposition = GetAbsolutePosition(ic);
                int Left = absoluteposition.X - ic.X;
                Bitmap bmp = getBackBuffer(false);
                Rectangle updatedrect = this.GetAbsoluteBounds(ic);
                lock (bmp)
                {
                    Graphics bg = System.Drawing.Graphics.FromImage(bmp);
                    lock (bg)
                    {
                        if (!updatedrect.IntersectsWith(this.getPosition()))
                        {
                            return;
                        }
                        Util.GraphicsWrapper cg = new GraphicsWrapper(bg);
                        Region updatedregion = new Region(updatedrect);
                        updatedregion.Intersect(this.getPosition());
                        bg.Clip = updatedregion;
                        try
                        {
                            // The y offset is the carrusel top plus PositionY, the same sum
                            // GetAbsolutePosition uses.
                            ic.Paint(Left, this.getPosition().Y + PositionY, cg, true);
                        }
                        catch (Exception e)
                        {
                            Debug.WriteLine("" + e, "Exception");
                        }
                        cg.ReleaseHdc();
                        bg.ResetClip();
                    }
                }
                if (tw.paginasel.Contains(this) || tw.footer == this)
                {
                    if (tw.PaintingAllowed() || force)
                    {
                        lock (g.g)
                        {
                            Region oldclip = g.g.Clip.Clone();
                            g.g.Clip.Intersect(this.getPosition());
                            g.g.DrawImage(bmp, updatedrect, updatedrect, GraphicsUnit.Pixel);
                            g.g.Clip = oldclip;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("" + e, "Exception");
            }
        }


        /// <summary>
        /// Polls mustUpdate; for each child reporting a change, its screen bounds are added to the
        /// caller's region, it is repainted on screen and it is queued for the private bitmap. When
        /// anything changed, the optional top line is redrawn and, if the bitmap exists,
        /// UpdateBackBuffer runs on a new thread.
        /// </summary>
        public void UpdateComponents(Util.GraphicsWrapper wnd, Region updated)
        {
            bool found = false;
            lock (wnd)
            {
                foreach (AbsComponente c in mustUpdate)
                {
                    if (c.Changed())
                    {
                        found = true;
                        updated.Union(this.GetAbsoluteBounds(c));
                        this.UpdateScreenComponent(c, wnd);
                        lock (updatedComponents)
                        {
                            if (!updatedComponents.Contains(c))
                            {
                                updatedComponents.Add(c);
                            }
                        }
                    }
                }
                if (Skin.paintline)
                {
                    if (found)
                    {
                        wnd.g.DrawLine(new Pen(tw.GetSkin().lineColor), 0, Y, InnerWidth, Y);
                    }
                }
                if (found && backbuffer != null)
                {
                    Thread th = new Thread(new System.Threading.ThreadStart(UpdateBackBuffer));
                    th.Start();
                }
            }
        }

        /// <summary>
        /// Repaints queued children into the private bitmap in inner coordinates, working on a
        /// snapshot so the queue can be removed from during the loop. Each child gets the clip set
        /// to its own rectangle, a refilled background and a paint at offset 0, 0. Does nothing
        /// unless the carrusel backbuffers and its bitmap exists.
        /// </summary>
        public void UpdateBackBuffer()
        {
            if (backbuffering)
            {
                bool paintline = false;
                if (backbuffer != null)
                {
                    Graphics bg = Graphics.FromImage(backbuffer);
                    lock (bg)
                    {
                        List<AbsComponente> chlds = new List<AbsComponente>();
                        chlds.AddRange(updatedComponents);
                        Util.GraphicsWrapper bgg = new GraphicsWrapper(bg);

                        try
                        {

                            foreach (AbsComponente c in chlds)
                            {
                                paintline = true;
                                bg.Clip = new Region(new Rectangle(c.X, c.Y, c.Width, c.Height));
                                FillBackbufferBackground(bgg);
                                c.Paint(0, 0, bgg, false);
                                updatedComponents.Remove(c);
                            }
                            bg.ResetClip();
                        }
                        catch (Exception e)
                        {
                            Debug.WriteLine("" + e, "Exception");
                        }
                        bgg.ReleaseHdc();
                        if (Skin.paintline)
                        {
                            if (paintline)
                            {
                                bg.DrawLine(new Pen(tw.GetSkin().lineColor), 0, Y, this.InnerWidth, Y);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the private bitmap's background across the whole inner area. Fake mode, a carrusel
        /// that does not scroll, or an opaque skin uses the single brush from GetBackGround(false).
        /// Otherwise a Width by Height tile is composed from the window background image offset by
        /// the carrusel's screen position, the row brush and the row image, and a TextureBrush
        /// repeats it: with InnerWidth 720 and Width 240 the tile appears three times side by side.
        /// </summary>
        private void FillBackbufferBackground(Util.GraphicsWrapper g)
        {
            Brush b;
            if ((Scrollable() && ci.transparency == TRANSPARENCYMODE.Fake) || (!Scrollable() || !Skin.trasparency))
            {
                b = GetBackGround(false);
                g.g.FillRectangle(b, new Rectangle(0, 0, InnerWidth, InnerHeight));
                b.Dispose();
            }
            else
            {
                Bitmap background = null;
                Brush bg = null;
                try
                {
                    background = new Bitmap(Width, Height);
                    Util.GraphicsWrapper gwr = new GraphicsWrapper(System.Drawing.Graphics.FromImage(background));
                    if (tw.GetSkin().backgroundImage != null)
                    {
                        gwr.g.DrawImage(tw.GetSkin().backgroundImage, -getPosition().X, -getPosition().Y);
                    }
                    if (Skin.rowbackgroundImage != null)
                    {
                        bg = Skin.rowbackground;
                        gwr.g.FillRegion(bg, gwr.g.Clip);
                        bg.Dispose();
                        bg = null;
                    }
                    if (Skin.rowbackimage != null)
                    {
                        lock (Skin.rowbackimage)
                        {
                            try
                            {
                                Rectangle region = new Rectangle(0, 0, this.Width, this.Height);
                                Skin.rowbackimage.Draw(gwr.GetHdc(), 0, 0, Width, Height);
                            }
                            catch (Exception e)
                            {
                                Debug.WriteLine("Error drawing rowbackimage" + e);
                            }
                        }
                        gwr.ReleaseHdc();
                    }
                    bg = new TextureBrush(background);
                    g.g.FillRectangle(bg, new Rectangle(0, 0, InnerWidth, InnerHeight));
                }
                catch (Exception e)
                {
                    Debug.WriteLine("" + e);
                }
                if (bg != null)
                    bg.Dispose();
                if (background != null)
                    background.Dispose();
            }
        }


		/// <summary>
		/// Decides backbuffering and, when it is on, re-renders the whole inner area into a new
		/// bitmap that replaces the old one under the lock on this. Children are painted with
		/// relative coordinates, so the bitmap is in inner coordinates. Unless the configuration
		/// clears back buffers, each child is then registered with the bitmap and its own position.
		/// </summary>
		private void PaintComponents()
		{
            if (!Scrollable() || ci.transparency == TRANSPARENCYMODE.True)
            {
                backbuffering = false;
            }
            else if (Scrollable())
            {
                backbuffering = true;
				lock(this){ //esto es para que no intenten acceder a la variable backbuffer mientras la liamos. Carrusel.paint(paint) por ejemplo.
					if(backbuffer != null)
					{
	                    lock(backbuffer)
						{
	                        backbuffer.Dispose();
						}
                        backbuffer = null;
					}
					// The render goes into a fresh bitmap that is assigned to the field only once
					// it is complete.
					Bitmap bmp = new Bitmap(InnerWidth, InnerHeight);
					Util.GraphicsWrapper g = new GraphicsWrapper(System.Drawing.Graphics.FromImage(bmp));
					FillBackbufferBackground(g);
					PaintComponents(0, 0, g, new Rectangle(0, 0, InnerWidth, InnerHeight),false,true);
					g.ReleaseHdc();
					backbuffer = bmp;
					if(!tw.config.clearbackbuffers)
					{
					    foreach (AbsComponente ic in Componentes)
					    {
                            ic.RegisterImageCopy(backbuffer, new Point(ic.X,ic.Y));
					    }
					}
				}
			}
		}

		/// <summary>
		/// Paints every child at the given offsets and then the optional top line across InnerWidth
		/// at yoffset; an exception from a child stops the loop and goes to debug output.
		/// </summary>
		private void PaintComponents(int xoffset,int yoffset,Util.GraphicsWrapper g)
		{
			lock(g.g)
			{
				try{
					for(int i=0;i<Componentes.Count;i++)
					{
						Componentes[i].Paint(xoffset,yoffset,g,false);
					}
				}catch(Exception e){
					Debug.WriteLine("" + e, "Exception");
				}
			}
			g.ReleaseHdc();
            if (Skin.paintline)
            {
			    g.g.DrawLine(new Pen(tw.GetSkin().lineColor), 0, yoffset, this.InnerWidth, yoffset);
            }
		}

		private Region PaintComponents(int xoffset,int yoffset,Util.GraphicsWrapper g,Rectangle bounds)
		{
			return PaintComponents(xoffset,yoffset,g,bounds,false,false);
		}

		/// <summary>
		/// Paints the children whose bounds meet both the given bounds and the current clip, each
		/// with the clip narrowed to its own rectangle (and to the carrusel when not relative), and
		/// returns the bounds minus those rectangles. relative uses each child's inner rectangle,
		/// for drawing into the private bitmap; otherwise screen bounds are used. The offset R
		/// minus the child position makes each child land on R. The original clip is restored, and
		/// with update the children are queued and the bitmap patched afterwards.
		/// </summary>
		private Region PaintComponents(int xoffset,int yoffset,Util.GraphicsWrapper g,Rectangle bounds,bool update,bool relative)
		{
			Region toret = new Region(bounds);

			lock(g.g)
			{
				Region o = g.g.Clip.Clone();
				Rectangle R;
				// The clip's bounding box, truncated to integers, is what each child's rectangle
				// is tested against.
				RectangleF t = g.g.Clip.GetBounds(g.g);
				Rectangle clipbounds = new Rectangle((int)t.X,(int)t.Y,(int)t.Width,(int)t.Height);
				try{
					for(int i=0;i<Componentes.Count;i++)
					{
						if (relative)
						{
							R = Componentes[i].Rectangle;
						}
						else
						{
							R = GetAbsoluteBounds(Componentes[i]);
						}
						if (R.IntersectsWith(bounds) && R.IntersectsWith(clipbounds))
						{
							toret.Exclude(R);
							
							if (update)
							{
								lock (this.updatedComponents)
								{
									this.updatedComponents.Add(Componentes[i]);
								}
							}
                            Region cr = new Region(R);
                            cr.Intersect(clipbounds);
                            if (!relative)
                            {
                                cr.Intersect(getPosition());
                            }
                            g.g.Clip = cr;
							Componentes[i].Paint(R.X - Componentes[i].X, R.Y - Componentes[i].Y, g, false);
                            cr.Dispose();
						}
					}
                    if (Skin.paintline)
                    {
                        g.g.DrawLine(new Pen(tw.GetSkin().lineColor), 0, yoffset, this.InnerWidth, yoffset);
                    }
				}catch(Exception e){
					Debug.WriteLine("" + e, "Exception");
				}
				g.g.Clip = o;
				g.ReleaseHdc();
            }
            if (update)
            {
                UpdateBackBuffer();
            }
			return toret;
		}

		/// <summary>
		/// Union of the screen bounds of children that overlap the carrusel; it starts from an
		/// explicitly emptied region because a new GDI+ Region is infinite.
		/// </summary>
		private Region RegionComponents()
		{
			Region toret = new Region();
			toret.MakeEmpty();
			Rectangle R;
			Rectangle p = getPosition();
			for(int i=0;i<Componentes.Count;i++)
			{
			    R = GetAbsoluteBounds(Componentes[i]);
				if (R.IntersectsWith(p))
				{
					toret.Union(R);
				}
			}
			return toret;
		}

		/// <summary>
		/// Comparisons are strict, so edge pixels are outside: with Top 100 and Height 50, y 100
		/// and y 150 both miss while y 101 to 149 hit.
		/// </summary>
		public bool ContainsAbsolutePoint(ref Point p)
		{
            if (!Visible)
            {
                return false;
            }
			int Top;
			int Left;
			Rectangle R = getPosition();
			Top = R.Y;
			Left = getPosition().X;
			if(Top < p.Y && Height + Top > p.Y && Left < p.X && Width + Left > p.X)
			{
				return true;
			}
			return false;
		}




		/// <summary>
		/// Uses the inherited ContainsPoint rather than ContainsAbsolutePoint, and shows the name
		/// of the child found in the OSD.
		/// </summary>
		public AbsComponente GetItemAt(Point p)
		{
			if(this.ContainsPoint(ref p))
			{
				foreach(AbsComponente ic in Componentes)
				{
					if(GetAbsoluteBounds(ic).Contains(p))
					{
						tw.paintOSD(ic.Name, null);
						return ic;
					}
				}
			}
			return null;
		}

        public override void Click(Point p, ThrottleWindow mf)
        {
            if (!Visible)
            {
                return;
            }
            AbsComponente ic = GetComponentAt(ref p);
            if (ic != null)
            {
                ic.Click(p, mf);
            }
        }

        /// <summary>
        /// When p is inside the carrusel it is rewritten in place into inner coordinates, even if
        /// no child is then found. For a wide scrollable strip, x adds (InnerWidth - Width) / 2 -
        /// PositionX and wraps by InnerWidth: with Width 240, InnerWidth 600 and PositionX -120,
        /// offset 50 becomes 50 + 180 + 120 = 350. Otherwise the centring offset is subtracted.
        /// Children are tested from last to first, so the one painted last wins where they overlap.
        /// </summary>
        public AbsComponente GetComponentAt(ref Point p)
        {
            if (ContainsAbsolutePoint(ref p))
            {
                p.X = p.X - getPosition().X;
                int width = this.Width;
                if (Scrollable() && this.InnerWidth > Width)
                {
                    p.X += (InnerWidth - width) / 2 - PositionX;
                    if (p.X < 0)
                    {
                        p.X += InnerWidth;
                    }
                    if (p.X > InnerWidth)
                    {
                        p.X -= InnerWidth;
                    }
                }
                else
                {
                    p.X -= (width - InnerWidth) / 2;
                }
                p.Y = p.Y - (getPosition().Y + PositionY);
                if (ci.scrollingmode == ThrottleLibrary.Componentes.Info.SCROLLINGMODE.Paged)
                {
                    p.X -= (Width - Math.Min(Width, InnerWidth)) / 2;
                }
                for (int i = Componentes.Count - 1; i >= 0; i--)
                {
                    if (Componentes[i].Visible && Componentes[i].ContainsPoint(ref p))
                    {
                        return Componentes[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A focused child receives the pointer event even away from it; otherwise the child under
        /// the point does.
        /// </summary>
        public override void MouseOver(Point p)
        {
            if (!Visible)
            {
                return;
            }
            AbsComponente ic = GetComponentAt(ref p);
            if (this.Focused != null)
            {
                ic = Focused;
            }
            if (ic != null)
            {
                ic.MouseOver(p);
            }
        }

        /// <summary>
        /// Capture is released after the event is delivered.
        /// </summary>
        public override void MouseUp(Point p)
        {
            if (!Visible)
            {
                return;
            }
            AbsComponente ic = GetComponentAt(ref p);
            if (this.Focused != null)
            {
                ic = Focused;
            }
            if (ic != null)
            {
                ic.MouseUp(p);
            }
            this.Focused = null;
        }

        public override void MouseDown(Point p)
        {
            if (!Visible)
            {
                return;
            }
            AbsComponente ic = GetComponentAt(ref p);
            if (this.Focused != null)
            {
                ic = Focused;
            }
            if (ic != null)
            {
                ic.MouseDown(p);
            }
        }

        /// <summary>
        /// Keyboard activation: the selected child is clicked at point 0, 0.
        /// </summary>
        public void Click(ThrottleWindow mf)
        {
            if (!Visible)
            {
                return;
            }
            if (selComponente != null)
            {
                Point p = new Point(0, 0);
                selComponente.Click(p, mf);
            }
        }

		/// <summary>
		/// Clearing threadgo cancels a goToInit that has not started yet.
		/// </summary>
		public void Press(ref Point p)
		{
            if (!Visible)
            {
                return;
            }
            this.clearGoToInit();
			AbsComponente ic = GetComponentAt(ref p);
			selectComponent(ic,true);
		}

        /// <summary>
        /// Releases the previous selection, then marks the new child, repaints it in its selected
        /// state (through the buffer when scrollable, by rectangle otherwise) and sets its status
        /// back to false, leaving the highlighted pixels on screen. Outside Direct mode the child's
        /// name is shown in the OSD.
        /// </summary>
        public void selectComponent(AbsComponente ic, bool paintRelease)
        {
            Util.GraphicsWrapper g = tw.GetGraphics();
            lock (g.g)
            {
                ReleaseAll(g, paintRelease);
                if (ic != null)
                {
                    selComponente = ic;
                    ic.SetStatus(true);
                    if (Scrollable())
                    {
                        UpdateScreenComponent(ic, g);
                    }
                    else
                    {
                        Refresh(ic.Rectangle, false);
                    }
                    ic.SetStatus(false);
                    if (ci.scrollingmode != ThrottleLibrary.Componentes.Info.SCROLLINGMODE.Direct)
                    {
                        tw.paintOSD(ic.Name,g);
                    }
                }
            }
        }

        public void ReleaseAll(Util.GraphicsWrapper g)
        {
            ReleaseAll(g, !scrolling);
        }

        /// <summary>
        /// Repaints the selected child unselected when painting is requested and the carrusel is
        /// shown. A full repaint through the buffer follows unless an animation is running, or
        /// nothing was selected and the last paint was already transparent.
        /// </summary>
        public void ReleaseAll(Util.GraphicsWrapper g, bool paint)
        {
		    AbsComponente ic = selComponente;
            if (ic != null)
            {
                ic.SetStatus(false);
                if (paint)
                {
                    if (tw.paginasel.Contains(this) || tw.footer == this)
                    {
                        lock (g.g)
                        {
                            Region o = g.g.Clip.Clone();
                            Region r = g.g.Clip;
                            r.Intersect(this.getPosition());
                            g.g.Clip = r;
                            if (Scrollable())
                            {
                                this.UpdateScreenComponent(ic, g);
                            }
                            else
                            {
                                Refresh(ic.Rectangle, false);
                            }
                            g.g.Clip = o;
                            r.Dispose();
                        }
                    }
                }
            }
            if (paint && !going)
            {
                if (ic == null && !lastpaintedwithbackground || ic != null)
                {
                    Paint(g, true, true);
                }
            }
            ic = null;
        }


        /// <summary>
        /// Returns the first child, in list order, whose right edge lies past the viewport centre,
        /// since InnerWidth / 2 minus the normalized position is the inner x under the centre.
        /// Example: InnerWidth 600, Width 240, position 180: the centre is at inner x 120, so a
        /// child at X 0 width 100 is skipped and one at X 100 width 100 is returned. Falls back to
        /// the first child, or null when there are none.
        /// </summary>
        public AbsComponente getDefaultComponent()
        {
            foreach (AbsComponente c in Componentes)
            {
                if (InnerWidth / 2 - c.X - c.Width < GrantPosition(PositionX + ScrollX))
                {
                    return c;
                }
            }
			if(Componentes.Count > 0)
			{
				return Componentes[0];
			}
			return null;
        }

        public void threadGoSelected()
        {
            threadGoSelected(true);
        }

		/// <summary>
		/// Animates the strip so the selected child ends centred. A caller arriving while another
		/// waits returns at once; the waiter sets onewaitting, which also stops a running animation
		/// loop, and polls until going is false and keyready is true. The goal is the centring
		/// delta clamped by GrantScroll: with Width 240 and a child at screen x 300, width 40, it
		/// is 120 - 320 = -200.
		/// </summary>
		public void threadGoSelected(bool mark)
		{
			if(!Scrollable() || onewaitting){
				return;
			}
			Thread th = threadgo;
			lock (tw.openthreads) tw.openthreads.Add(th);
			onewaitting = true;

			if(!keyready)
			{
				Thread.Sleep(5);
			}
			while(going || !keyready){
				Application.DoEvents();
				Thread.Sleep(40);
			}
			onewaitting = false;

			if(selComponente==null)
			{
				lock (tw.openthreads) tw.openthreads.Remove(th);
				return;
			}		
			int goal = GrantScroll(Width/2 - (GetAbsoluteBounds(selComponente).X + selComponente.Width/2));
			going = true;
			FixScrolling();

			int totalgoal = goal;
			if(goal != 0)
			{
				int sign = Math.Abs(goal)/goal;
				goal *= sign;
			
				// After a horizontal D-pad move, the animation goes the other way round when that
				// is no longer: with InnerWidth 600, a goal of magnitude 500 is compared with |500
				// - 600| = 100, so the target becomes +100 and the sign is reversed.
				if(stepX != 0)
				{
					int OtherGoal = Math.Abs(goal-this.InnerWidth);
					if(Math.Min(OtherGoal,goal) == OtherGoal)
					{
						totalgoal = sign*(totalgoal*sign-InnerWidth);
						goal = goal - this.InnerWidth;
						goal = Math.Abs(goal);
						sign = -1*sign;
					}
				}
											
				// The first frame covers half the distance, then steps shrink to step / 1.3 + 1
				// with a floor of 10. For a goal of 200 the frames scroll to 100 and 177 before
				// the loop ends, and the final SetScroll lands on 200. Each frame sleeps whatever
				// is left of 1000 / fps milliseconds.
				int newstep = goal/2;
				goal -= newstep;
				int MsPerFrame = (int)(1000/tw.config.fps);
				long previous;
				previous = ThrottleLibrary.Util.PlatformAPIs.GetTickCount();
				while(goal > 0 && !onewaitting)
				{
					newstep= (int)Math.Floor(newstep/1.3) +1;
					if(newstep < 10)
					{
						newstep = 10;
					}

					SetScroll((totalgoal*sign-goal)*sign,ScrollY);

					previous = ThrottleLibrary.Util.PlatformAPIs.GetTickCount();
					Paint(tw.GetGraphics(),false,true);
                    int SleepTime = MsPerFrame - (int)(ThrottleLibrary.Util.PlatformAPIs.GetTickCount() - previous);
                    if (SleepTime > 0)
                    {
                        System.Threading.Thread.Sleep(SleepTime);
                    }

					goal -= newstep;
				}
			}
			// A newer selection is waiting, so this animation stops where it is and leaves the
			// offset for that one to commit.
			if(onewaitting){
				going = false;
				lock (tw.openthreads) tw.openthreads.Remove(th);
				return;
			}

			// Lands exactly on the goal, commits it and paints opaque through the buffer.
			if(totalgoal != 0)
			{
				SetScroll(totalgoal,ScrollY);
				FixScrolling();
				Paint(tw.GetGraphics(),false,true);
			}

			if(selComponente != null)
			{
				// Without a skin selection image, the selection is outlined in the skin line
				// colour straight onto the window graphics.
				if(mark && Skin.selImage == null )
                {
                    tw.GetGraphics().g.ResetClip();
				    tw.GetGraphics().g.DrawRectangle(new Pen(Skin.lineColor),GetAbsoluteBounds(selComponente));
				}
			}
			going = false;

			// After a short pause, only the thread still held in threadgo repaints transparently
			// and redraws the outline.
			Thread.Sleep(200);
			if(th == threadgo){//El if es para que no pinte si queremos parar un go en medio... para por ejemplo lanzar un goInit, aunque lo dejo.
				if(totalgoal != 0)
				{
					Paint(tw.GetGraphics(),true,true);
				}
				if(selComponente != null)
				{
					if(mark && Skin.selImage == null)
                    {
                        tw.GetGraphics().g.ResetClip();
						tw.GetGraphics().g.DrawRectangle(new Pen(Skin.lineColor),GetAbsoluteBounds(selComponente));
					}
				}
			}
			lock (tw.openthreads) tw.openthreads.Remove(th);
		}

        public void goToInit()
        {
            this.goToInit(false);
        }

		/// <summary>
		/// Schedules threadGoInit: the new thread is stored in threadgo, the caller sleeps
		/// gotoinittimeout, and the thread starts only if threadgo was not replaced or cleared
		/// meanwhile and the mouse is not down on this selected carrusel. Only scrollable carrusels
		/// do this, and only with goInit set or when forced.
		/// </summary>
		public void goToInit(bool force)
		{
			if(Scrollable())
			{
				if(ci.goInit || force)
				{
					Thread th = new Thread(new System.Threading.ThreadStart(threadGoInit));
					threadgo = th;
					System.Threading.Thread.Sleep(tw.config.gotoinittimeout);
					if(th == threadgo)
                    {//El if es para que no pinte si queremos parar un go en medio... para por ejemplo lanzar un goSelected, aunque lo dejo.
                        if (tw.getCarruselSeleccionado() != this || !tw.MouseDownFlag) // Si no es porque se ha clicado.
                        {
                            threadgo.Start();
                        }
                    }
				}
			}
		}

        public void clearGoToInit()
        {
            threadgo = null;
        }

        /// <summary>
        /// Shown means part of the selected page, or being the footer.
        /// </summary>
        public bool isVisible()
        {
            return (tw.paginasel != null && tw.paginasel.Contains(this) || tw.footer == this);
        }

		/// <summary>
		/// Animates back to the initial offset. When painting is not allowed, it schedules itself
		/// again through goToInit, which waits and then needs goInit to be set. The target puts the
		/// strip's left edge at initOffset, and an offset beyond InnerWidth is reset to 0.
		/// </summary>
		public void threadGoInit()
		{
            if (!tw.PaintingAllowed())
            {
                goToInit();
                return;
            }
            if (!Scrollable())
			{
				return;
			}
			Thread th = threadgo;
			lock (tw.openthreads) tw.openthreads.Add(th);
			
			if (ci.initOffset > this.InnerWidth)
			{
                ci.initOffset = 0;
			}



			// Example: Width 240, InnerWidth 600, initOffset 0: goal 180, the position that puts
			// the left edge at 0; from PositionX -120 the distance is 300.
			int goal = -((Width-InnerWidth)/2) + ci.initOffset;
			going = true;
			FixScrolling();

			// Distance from the current position to the target. signedgoal keeps the signed value,
			// and totalgoal becomes its magnitude for the countdown.
			int totalgoal = goal - GetPosition();
			int signedgoal = totalgoal;
			if(totalgoal != 0 && isVisible())
			{
				int sign = Math.Abs(totalgoal)/totalgoal;
				totalgoal = totalgoal*sign;
                // As in threadGoSelected, a horizontal D-pad history allows going the other way
                // round, and a tie also takes it because Math.Min then equals OtherGoal: 300
                // against |300 - 600| = 300 switches to -300.
                if (this.stepX != 0)
                {
                    int OtherGoal = Math.Abs(totalgoal - this.InnerWidth);
                    if (Math.Min(OtherGoal, totalgoal) == OtherGoal)
                    {
                        signedgoal = sign * (signedgoal * sign - this.InnerWidth);
                        totalgoal = totalgoal - this.InnerWidth;
                        totalgoal = Math.Abs(totalgoal);
                        sign = -1 * sign;
                    }
                }
				// Starts at a third of the distance; steps shrink to step / 1.2 + 1, never below
				// 5, with message pumping and a 10 ms sleep per frame. The loop also stops when
				// the carrusel leaves the screen or a selection is waiting.
				int newstep = totalgoal/3;
				while(totalgoal > 0 && !onewaitting && isVisible())
				{
                    newstep = (int)Math.Floor((newstep) / 1.2) + 1;

					if(newstep < 5)
					{
						newstep = 5;
					}

					SetScroll((signedgoal*sign-totalgoal)*sign,ScrollY);
					Paint(tw.GetGraphics(),false,true);
                    Application.DoEvents();
                    Thread.Sleep(10);
					totalgoal -= newstep;
				}
			}
			if(onewaitting){
				going = false;
				lock (tw.openthreads) tw.openthreads.Remove(th);
				return;
			}

			// Lands on the target, commits it, and paints once opaque and once transparent.
			if(isVisible() && signedgoal != 0)
			{
				SetScroll(signedgoal,ScrollY);
				FixScrolling();
				Paint(tw.GetGraphics(),false,true);
				Paint(tw.GetGraphics(), true, true);
			}

			going = false;
			lock (tw.openthreads) tw.openthreads.Remove(th);
		}

		//goes left,right or none (0) it starts going to the page,and goes to the next or on page per process
		public void goPage(int direction)
		{
			// Only a strip at least as wide as the carrusel is paged.
			if(this.InnerWidth < this.Width)
			{
				return;
			}

			// The paging direction follows the sign of the current drag offset ScrollX, and a drag
			// shorter than 30 * VGACompat pixels snaps back to the current page.
			direction = Math.Sign(ScrollX);
			int back = 1;
			if(Math.Abs(ScrollX) < (30*tw.config.VGACompat))
			{
				back = 0;
			}

			int totalgoal =  Math.Abs(ScrollX);
			int Width = this.Width;
			int XLoc = GetLocX();
			
			// XLoc - ScrollX is the committed left edge; when it is positive it is moved one
			// InnerWidth left, so page numbers run 0, -1, -2 and so on.
			if(XLoc-ScrollX > 0){
				XLoc-=InnerWidth;
			}

			int page = (int) Math.Floor((double)((XLoc-ScrollX) / Width));
			int newpage = page + direction*back;
			
			//if page is at the right... the wrapping...
			int wrap = 0;
			// Past either end the target wraps: a page above 0 becomes the last page shifted by
			// InnerWidth, and a page below the last becomes page 0 shifted back by InnerWidth.
			if(newpage > 0){
				wrap = InnerWidth;
				newpage = - (int) Math.Floor((double)(InnerWidth / Width))+back;
			}
			
			if(newpage < -(int) Math.Floor((double)(InnerWidth / Width))){
				wrap = -InnerWidth;
				newpage = 0;
			}
						
			// When the last page is partial, because InnerWidth is not a multiple of Width, moving
			// right from page 0 targets the last page index directly.
			if(page == 0 && direction*back > 0 && InnerWidth % Width != 0)
			{
				newpage= - (int) Math.Floor((double)(InnerWidth / Width));
			}


			// The local Width is reused as the distance to cover. Example with VGACompat 1: Width
			// 240, InnerWidth 720, committed edge -240 (page -1), ScrollX -100: direction -1,
			// target page -2, finalgoal -480, distance 240; i runs from 100 up to 240 and ScrollX
			// ends at -240, leaving the edge at -480.
			int finalgoal = newpage*Width+wrap;
			Width = Math.Abs(finalgoal-(XLoc-ScrollX));
			// Steps start at the remaining distance over 3.4 and shrink by 1.1 down to 5 pixels; a
			// frame whose paint takes over 200 ms ends the animation at once.
			double newstep = Math.Abs(Width - totalgoal) / 3.4;
            int MsPerFrame = (int)(1000/tw.config.fps);
            long previous = ThrottleLibrary.Util.PlatformAPIs.GetTickCount();
            int SleepTime = 0;
            int i = totalgoal;
            while (i <= Width)
			{
				newstep = newstep / 1.1;
				if(newstep < 5)
				{
					newstep = 5;
				}

				SetScroll(i*direction,ScrollY);
				previous = ThrottleLibrary.Util.PlatformAPIs.GetTickCount();
				Paint(tw.GetGraphics(),false,true);
                SleepTime = (int)(ThrottleLibrary.Util.PlatformAPIs.GetTickCount() - previous);
                if (SleepTime > 200)
                {
                    i = Width + 1;
                }
                else
                {
                    SleepTime = MsPerFrame - SleepTime;
                    if (SleepTime > 0)
                    {
                        System.Threading.Thread.Sleep(SleepTime);
                    }
                }
                i += (int)newstep;
			}
			// Lands on the target, commits it, and paints opaque then transparent.
			SetScroll(Width*direction,ScrollY);
			FixScrolling();
			Paint(tw.GetGraphics(),false,true);
			Paint(tw.GetGraphics(),true,true);
		}

		public void moveNextItem(int Direction)
		{
			// Selects the child past the viewport centre and centres it without drawing the
			// outline.
			selComponente = this.getDefaultComponent();
			threadGoSelected(false);
		}

        /// <summary>
        /// False si no hay nada que hacer Carrusel fuera, true si hay algún cierre o si hay que salir del carrusel.
        /// </summary>
		public bool DPadMove(int stepX, int stepY,bool entrando)
		{
			// A move already in progress turns this one away with false.
			if(processing){
				return false;
			}
            processing = true;
			this.stepX = stepX;
			this.stepY = stepY;
			int ncol = stepX;
			int nrow = stepY;
			
			// Without a selection, the child past the viewport centre is the starting point; with
			// no children at all the call returns false.
			if(selComponente == null)
			{
				selComponente = getDefaultComponent();
			}
			initpos = GetPosition();
			if(selComponente == null)
			{
			    processing = false;
				return false;
			}
			
			// The target cell is the selected child's column and row plus the step; a downward
			// step starts from the child's last spanned row, and entering from outside jumps to
			// the last row. A row outside 0 to rows - 1 returns true, meaning the carrusel should
			// be left.
			ncol += selComponente.GetCol();
			nrow +=	selComponente.GetRow();
						
			if(stepY > 0) nrow += selComponente.GetRowSpan()-1;
			if(entrando)
            {
                nrow = ci.rows-1;
            }
            if (nrow < 0)
            {
                processing = false;
                return true;
            }
            if (nrow >= ci.rows)
            {
                processing = false;
                return true;
            }
			// Columns wrap, taking the last child's column as the highest: with that column at 2,
			// a step right from column 2 goes to 0 and a step left from 0 goes to 2.
			if(ncol < 0)
			{
				ncol = Componentes[Componentes.Count-1].GetCol();
			}
			if(ncol > Componentes[Componentes.Count-1].GetCol())
			{
				ncol = 0;
			}

			// An exact cell match is selected at once; otherwise the last child met in the target
			// column is kept as a fallback, which sideways moves select, while a vertical move
			// with no exact match returns true to leave.
			AbsComponente ico = null;
			foreach(AbsComponente ic in Componentes)	
			{
				if(ic.isPos(nrow,ncol))
				{
					ico = null;
					selectComponent(ic,true);
					break;
				}
				else if(ic.GetCol() == ncol){
					ico = ic;
				}
			}

			if(ico != null && stepY == 0)
			{
				selectComponent(ico,true);
			}
			else
			{
                if (ico != null && stepY != 0)
                {
                    processing = false;
                    return true;
                }
			}

			// The centring animation runs on its own thread stored in threadgo, and it starts even
			// when no new child was selected.
			threadgo = new Thread(new System.Threading.ThreadStart(this.threadGoSelected));
			threadgo.Start();
			processing = false;
            return false;
        }


        /// <summary>
        /// Direct mode always counts as scrollable; the other modes except None scroll only when
        /// the content is taller or wider than the carrusel. Example: Width 240 and InnerWidth 720
        /// are scrollable in Paged mode but not in None.
        /// </summary>
        public bool Scrollable()
        {
            return ((ci.scrollingmode != ThrottleLibrary.Componentes.Info.SCROLLINGMODE.None) && (InnerHeight > Height || InnerWidth > Width)) || ci.scrollingmode == ThrottleLibrary.Componentes.Info.SCROLLINGMODE.Direct;
        }

        /// <summary>
        /// When the child's screen bounds are not wholly inside the primary screen, the child is
        /// scrolled to the carrusel centre and the offset is committed.
        /// </summary>
        public void FocusComponent(AbsComponente ic)
        {
            System.Drawing.Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            if (!r.Contains(this.GetAbsoluteBounds(ic)))
            {
                SetScroll(ScrollX + Width / 2 - (this.GetAbsoluteBounds(ic).X + ic.Width / 2), ScrollY);
                this.FixScrolling();
            }
        }

        /// <summary>
        /// First row-0 child, in list order, whose screen bounds contain x 0 just below their top,
        /// that is, the one crossing screen x 0.
        /// </summary>
        public AbsComponente GetAppearingComponent()
        {
            foreach (AbsComponente c in Componentes)
            {
                if (c.GetRow() == 0)
                {
                    Rectangle r = GetAbsoluteBounds(c);
                    if (r.Contains(0, r.Y + 1))
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Shows the child again on screen, through the buffer when scrollable or by its inner
        /// rectangle otherwise, then queues it and patches the private bitmap while holding the
        /// queue lock.
        /// </summary>
        public override void PaintComponent(AbsComponente ic)
        {
            if (Scrollable())
            {
                UpdateScreenComponent(ic, tw.GetGraphics());
            }
            else
            {
                Refresh(new Rectangle(ic.X, ic.Y, ic.Width, ic.Height));
            }
            lock (updatedComponents)
            {
                updatedComponents.Add(ic);
                UpdateBackBuffer();
            }
        }

        /// <summary>
        /// Left edge of the strip relative to the carrusel, including the transient drag offset.
        /// </summary>
        public int GetLocX()
        {
            return (this.Width - this.InnerWidth) / 2 + this.PositionX + ScrollX;
        }

        public int GetBottom()
        {
            return this.Y + this.Height;
        }
	}
}
