/*
 * Hosts the launcher window: it reads a configuration XML and a vars XML, builds a Config, a
 * PluginsPool and a ThrottleWindow from them, and hands paint, key, focus and close events to that
 * ThrottleWindow. Each mouse event instead runs on its own thread through ThrowMouseEvent, which
 * keeps the thread in the ThrottleWindow's openthreads list under a lock while it runs. The
 * constructors call InitializeComponent and then startup, which creates config, pluginspool and
 * tw; the event handlers use these, so startup has to finish before painting or input arrive. An
 * optional registry image path replaces the skin's background image.
 */
namespace ThrottleLibrary
{
    using System;
	using System.Drawing;
    using System.Windows.Forms;
    using ThrottleLibrary.Componentes;
    using System.IO;
    using System.Xml;
    using System.Drawing.Imaging;
    using ThrottleLibrary.Util;
using ThrottleLibrary.TodayPlugin;
using System.Diagnostics;
using System.Reflection;
using System.Threading;


/// <summary>
/// Runs one callback with one point on a new thread each time execute is called, and tracks that
/// thread in the ThrottleWindow's openthreads list.
/// </summary>
public class ThrowMouseEvent  
{
    public delegate void funct(Point p);
    funct  evento;
    Point p;
    private Thread th;
    ThrottleWindow tw;


    public ThrowMouseEvent(Point p, funct evento,ThrottleWindow tw): this(p,evento,tw,true)
    {
    
    }
    public ThrowMouseEvent(Point p, funct evento,ThrottleWindow tw, bool bloqueo)
    {
        this.tw = tw;
        this.evento = evento;
        this.p = p;
    }
    public void execute()
    {
       th  = new Thread(new ThreadStart(this.Run));
       // The thread is added to the list before it starts, so its own Remove in Run can never run
       // before the Add.
       lock (tw.openthreads) tw.openthreads.Add(th);
        th.Start();
    }

    private void Run()
    {
        // Errors from the callback are logged and swallowed, because an unhandled exception on a
        // worker thread would end the process.
        try
        {
            evento(p);
        }
        catch (Exception e)
        {
            Debug.WriteLine("" + e, "Exception");
        }
        finally
        {
            // Runs on success and failure alike; the running thread is the one added in execute,
            // so Remove finds it.
            lock (tw.openthreads) tw.openthreads.Remove(Thread.CurrentThread);
        }
    }

}



    public class MainForm : Form, ThrottleWindowListener
    {
        #region Fields

        private const int MARGIN = 20;

        private ThrottleWindow tw;

        protected Bitmap backBuffer;
        protected Image constantAlphaImage = null;
        private Config config = null;
        /// <summary>
        /// Set only by the constructor that takes ready-made XML documents; when true, closing the
        /// form does not end the application.
        /// </summary>
        private bool preview = false;

        private String configpath = "";

        private XmlDocument doc;


        /// <summary>
        /// Copy of the form's handle, set in startup and again after each constructor, used for the
        /// foreground check and for SetForegroundWindow.
        /// </summary>
        public nint pubhandle;
     

        private PluginsPool pluginspool;
        private WindowProcWrapper wpw;

        #endregion Fields

        #region Methodes

        public Boolean nopaintefect = true;



        public Boolean isFocused()
        {
            // The form counts as focused only when its handle is the current foreground window.
            return PlatformAPIs.GetForegroundWindow().Equals(pubhandle);
          
        }
        public void SetupReady()
        {
        }

    

        public nint getHDC()
        {
            return IntPtr.Zero;
        }
        public nint GetHandle()
        {
            return pubhandle;

        }

        public int GetWidth()
        {
            return Width;
        }

        public int GetHeight()
        {
            return Height;
        }

        public void throwResize()
        {
        }

        /// <summary>
        /// With State 0 the size is the primary screen's working area, which leaves out the
        /// taskbar; any other State gives the full screen. For example, on a 480x640 screen whose
        /// taskbar is 26 pixels tall, State 0 gives 480x614. If config is not loaded yet, the
        /// exception is caught and 1x1 is returned.
        /// </summary>
        public System.Drawing.Point GetSize()
        {
            try
            {
                switch (config.State)
                {
                    case 0: return new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height);
                    default: return new System.Drawing.Point(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
                }
            
            }
            catch (Exception)
            {
                //let try other thing and return desed size
            }
            return new Point(1,1);
        }


        public Config GetConfig()
        {
            return config;
        }

        public Skin GetSkin()
        {
            return config.skin;
        }

        public GraphicsWrapper GetGraphics()

        {
            // Each call wraps a fresh Graphics for the form.
            return new GraphicsWrapper(CreateGraphics());
        }

        /// <summary>
        /// Load the options from the configuration block
        /// </summary>
        /// /// <param name="xn">The configuration block</param>
        private void loadConfig(XmlNode xn,XmlDocument vars)
        {
            config = new Config(xn,vars,configpath);
            config.path = configpath;

            // Only States 0 and 1 change the window state; other values leave it as it was.
            switch (config.State)
            {
                case 0: WindowState = System.Windows.Forms.FormWindowState.Normal;
                    break;
                case 1: WindowState = System.Windows.Forms.FormWindowState.Maximized;
                    break;
               
            }
            
        }


        /// <summary>
        /// This constructor takes documents that are already loaded, marks the form as a preview
        /// and creates no WindowProcWrapper.
        /// </summary>
        public MainForm(XmlDocument doc, XmlDocument vars)
        {
            preview = true;
          
            InitializeComponent();
            startup(doc, vars);
            pubhandle = Handle;
        }


        public MainForm()
        {
           
        }

        /// <summary>
        /// conf is the setup folder and xmlname the configuration name; with xmlname "config" it
        /// reads conf\config.xml and conf\vars.xml. A missing configuration file throws out of the
        /// constructor, while a vars file that fails to load is only logged and an empty document
        /// is used.
        /// </summary>
        public MainForm(String conf,String xmlname)
        {

            string varspath = conf+"\\vars.xml";
            configpath = conf;
            conf = conf + "\\"+xmlname+".xml";
           
            InitializeComponent();
            String directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
         
            FileStream fsconfig = new FileStream(conf, FileMode.Open);
            XmlDocument docconfig = new XmlDocument();
            StreamReader sr = new StreamReader(fsconfig);
            docconfig.LoadXml(sr.ReadToEnd());

            //le tenemos que pasar directamente el doc del vars
            XmlDocument docvars = new XmlDocument();
            try
            {
                docvars.Load(varspath);
            }
            catch(Exception e)
            {
                Debug.WriteLine("" + e, "Exception");
            }

        
          

            startup(docconfig,docvars);


            // Closing the reader also closes the FileStream under it.
            sr.Close();

            
            pubhandle = Handle;
            // Built last, because it needs the skin and the plugin pool that startup creates.
            wpw = new WindowProcWrapper(this, GetSkin(),pluginspool);
        }
        public void startup( XmlDocument doc,XmlDocument vars)
        {
         
            pubhandle = Handle;
            this.doc = doc;

            // Config is created first because both PluginsPool and ThrottleWindow take it.
            loadConfig(doc.GetElementsByTagName("configuration")[0],vars);
            pluginspool = new PluginsPool(doc,pubhandle,config);

          
            tw = new ThrottleWindow(this, doc.DocumentElement, config, 1,pluginspool);

            //try launch other bg image
            Object bgpath = RegHelper.readKey("HKEY_LOCAL_MACHINE\\Software\\ThrottleLauncher\\MainAppBackground");
            // With no value or an empty one, the theme's own background is kept.
            if (bgpath == null || (bgpath.ToString().Length <= 0))
            {
                //nop nothing
            }
            else
            {
                Image oldImage = GetSkin().backgroundImage;
                Brush oldBrush = GetSkin().background;

                try
                {
                    // The old image is disposed only after the new one is assigned; the background
                    // brush is made from it.
                    // If the file cannot be loaded, the error is logged and the theme's own
                    // background stays.
                    GetSkin().backgroundImage = new Bitmap(System.IO.Path.GetFullPath(bgpath.ToString()));
                    //dispose last;
                    oldBrush.Dispose();
                    oldImage.Dispose();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("" + ex, "Exception");
                 
                }
               
                
            }

        }

        #endregion Methodes

        /// <summary>
        /// Left empty so the form does not fill its own background; ThrottleWindow paints the whole
        /// surface, using FillBackground where it needs to.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            // Every repaint also tells the ThrottleWindow that it has focus.
            tw.Paint(GetGraphics());
            tw.GotFocus();
        }

        /// <summary>
        /// The base method is not called, so the Resize event is never raised.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
        }

        private void MainForm_Load(object sender, EventArgs e)
        {

        }
        

        public void FillBackground(GraphicsWrapper g, Rectangle rect)
        {
            g.g.FillRectangle(GetSkin().background, rect);
        }

        private void MainForm_MouseMove(object sender, MouseEventArgs e)
        {
           // MouseMove, MouseDown and MouseUp each start a new thread, so the ThrottleWindow
           // handlers run off the UI thread.
           new ThrowMouseEvent(new Point(e.X, e.Y),new ThrowMouseEvent.funct(tw.MouseMove),tw).execute();
        }

        private void MainForm_MouseDown(object sender, MouseEventArgs e)
        {
            new ThrowMouseEvent(new Point(e.X, e.Y), new ThrowMouseEvent.funct(tw.MouseDown), tw).execute();
         
        }

        private void MainForm_MouseUp(object sender, MouseEventArgs e)
        {

            new ThrowMouseEvent(new Point(e.X, e.Y), new ThrowMouseEvent.funct(tw.MouseUp), tw).execute();
        
        }

        private void MainForm_Click(object sender, EventArgs e)
        {
               
        }

        private void MainForm_Activated(object sender, EventArgs e)
        {
            // Activated and GotFocus both move the input panel window, if found, to x 1000, y 240
            // at the form's width and 80 pixels tall, and LostFocus moves it back.
            nint r = PlatformAPIs.FindWindow("SipWndClass", null);
            

            if (r != IntPtr.Zero)
                PlatformAPIs.MoveWindow(r, 1000, 240, Width, 80, false);

            WindowHelper.SipShowIM(0);
           
        }

        private void MainForm_Closed(object sender, EventArgs e)
        {
            
            // The ThrottleWindow is closed before the form is disposed; a preview form leaves the
            // application running.
            tw.Close();
            base.Dispose();
            if(!preview)
                Application.Exit();
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            tw.KeyDown(e.KeyCode);
        }
        public void minimize()
        {
            // Only acts when this window is in the foreground.
            if (isFocused())
                PlatformAPIs.ShowWindow(GetHandle(), 6);
        }

        public void BringToFront()
        {
            PlatformAPIs.SetForegroundWindow(pubhandle);
        }

        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The ThrottleWindow gets Closing here before it gets Close in MainForm_Closed.
            tw.Closing();
           
        }

        private void MainForm_LostFocus(object sender, EventArgs e)
        {

            nint r = PlatformAPIs.FindWindow("SipWndClass", null);


            if (r != IntPtr.Zero)
                PlatformAPIs.MoveWindow(r, 0, Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Top - 80, Width, 80, true);
            WindowHelper.SipShowIM(0);
            tw.LostFocus();
        }

        private void MainForm_GotFocus(object sender, EventArgs e)
        {
            nint r = PlatformAPIs.FindWindow("SipWndClass", null);


            if (r != IntPtr.Zero)
                PlatformAPIs.MoveWindow(r, 1000, 240, Width, 80, false);
            WindowHelper.SipShowIM(0);
               
           
        }

        private void MainForm_KeyUp(object sender, KeyEventArgs e)
        {
            tw.KeyUp();
        }

        private void MainForm_KeyPress(object sender, KeyPressEventArgs e)
        {
           
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Subscribes the event handlers above; Resize is not subscribed.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "Throttle Launcher";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.Closed += new System.EventHandler(this.MainForm_Closed);
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseUp);
            this.Click += new System.EventHandler(this.MainForm_Click);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MainForm_KeyPress);
            this.LostFocus += new System.EventHandler(this.MainForm_LostFocus);
            this.GotFocus += new System.EventHandler(this.MainForm_GotFocus);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseMove);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseDown);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }
    }
}
