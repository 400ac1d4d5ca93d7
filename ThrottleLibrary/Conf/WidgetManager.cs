/*
 * Shows a dialog listing each subfolder of the Widgets folder beside the assembly, with its
 * optional preview.jpg, and lets the user toggle rows to pick widgets. The constructor takes the
 * current selection as a comma-separated Value. Load fills the list and marks the rows named in
 * Value. Closing rebuilds Value from the selected rows. Lista draws the rows itself and supports
 * tapping to toggle a row and dragging to scroll, with momentum after release.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Drawing;

namespace ThrottleLibrary.Conf {
	public class WidgetManager : Form {
		static public string WidgetsPath {
			get {
				// Converts the assembly's CodeBase URI to a local path and takes its folder.
				string path=Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
				path+="\\Widgets\\";
				return path;
			}
		}

		/// <summary>
		/// Rows are stacked top to bottom in paint order; ListStart is the scroll offset in pixels.
		/// </summary>
		private class Lista:System.Windows.Forms.PictureBox {
			public class Item {
				public Lista Parent;
				public int Top=0;
				public Image image=null;
				public bool Selected=false;
				public int Height {
					get {
						if (image!=null) {
							// E.g. minHeight 40 with a 30-pixel image gives 30*40/20+2 = 62.
							return Math.Max(image.Height*minHeight/20+2,minHeight);
						} else return minHeight;
					}
				}
				public Rectangle Rectangle {
					get {return new Rectangle(0,Top,Parent.Width,Height);}
				}
				public int Bottom {
					get {return Top+Height;}
				}
				public int TextTop {
					// Centres a minHeight-tall text band in the row, 2 pixels lower.
					get {return (Height-minHeight)/2+2+Top;}
				}
				public string text="";
				public Item(string text,Image img) {
					this.text=text; image=img;
				}
			}
			protected override void OnPaintBackground(PaintEventArgs e) {
			}

			public List<Item> Items=new List<Item>();
			public int _ListStart=0;
			public int ListStart {
				get { return _ListStart;}
				set {
					// E.g. rows ending at 500 in a 268-pixel control clamp 300 to 232; content
					// shorter than the control pins it to 0.
					if (value<0 || Items.Count<=0 || Height>Items[Items.Count-1].Bottom) _ListStart=0;
					else if (value+Height>Items[Items.Count-1].Bottom) _ListStart=Items[Items.Count-1].Bottom-Height;
					else _ListStart=value;
				}
			}

			protected override void OnPaint(PaintEventArgs e) {
				// Paints into an offscreen bitmap and copies it once. Each row's Top and Parent
				// are set here, so GetItem, Bottom and Rectangle rely on an earlier paint.
				Bitmap bmp=new Bitmap(Width,Height);
				try {
					System.Drawing.Graphics g=System.Drawing.Graphics.FromImage(bmp);
					g.Clear(Parent.BackColor);
					int top=0;
					foreach(Item i in Items) {
						i.Top=top;
						i.Parent=this;
						int left=10;
						Color c=Parent.BackColor;
						if (i.Selected) {
							c=System.Drawing.Color.LightBlue;
						}
						System.Drawing.Rectangle r=new System.Drawing.Rectangle(0,i.Top-ListStart,Width,i.Height);
						using (System.Drawing.SolidBrush b=new System.Drawing.SolidBrush(c)) g.FillRectangle (b,r);
						g.DrawLine(System.Drawing.Pens.Gray,0,i.Top-ListStart,Width,i.Top-ListStart);
						g.DrawLine(System.Drawing.Pens.Gray,0,i.Bottom-ListStart,Width,i.Bottom-ListStart);
						if (i.image!=null) {
							g.DrawImage(i.image,left,i.Top+1-ListStart);
							left+=10+i.image.Width;
						}
						using (System.Drawing.SolidBrush b=new System.Drawing.SolidBrush(Parent.ForeColor)) g.DrawString(i.text,Parent.Font,b,left,i.TextTop-ListStart);
						top=i.Bottom;
					}
					g.Dispose();
					e.Graphics.DrawImage(bmp,0,0);
				} catch(Exception) {
					
				}
				bmp.Dispose();
			}

			private Item GetItem(MouseEventArgs e) {
				foreach(Item i in Items) {
					// The bounds are strict, so a press exactly on a divider line selects nothing.
					if (e.Y>i.Top-ListStart && e.Y<i.Bottom-ListStart) {
						return i;
					}
				}
				return null;
			}
			private int YInit=0;
			private double anttime=0;
			private double speed=0;
			private double acumulativespeed=0;
			private bool scrolling=false;
			private bool mousedown=false;
			protected override void OnMouseUp(MouseEventArgs e) {
				mousedown=false;
				// A tap that never moved more than 10 pixels toggles the row under it.
				if (!scrolling) {
					Item i=GetItem(e);
					if (i!=null) {
						i.Selected=!i.Selected;
					}
					Refresh();
				} else { // do scrolling effect
					scrolling=false;
					// Momentum starts at four times the last speed and is divided by 1.3 every 30
					// ms until it drops below 1 or a new press arrives; DoEvents lets OnMouseDown
					// set mousedown.
					int sign=Math.Sign(speed);
					speed=Math.Abs(speed)*4;
					while(!mousedown && speed!=0) {
						speed/=1.3;
						ListStart+=(int)(sign*speed);
						if (speed<1) speed=0;
						Refresh();
						Thread.Sleep(30);
						System.Windows.Forms.Application.DoEvents();
					}
				}
				base.OnMouseUp (e);
			}

			protected override void OnMouseDown(MouseEventArgs e) {
				mousedown=true;
				YInit=e.Y;
				base.OnMouseDown (e);
			}

			protected override void OnMouseMove(MouseEventArgs e) {
				// Dragging starts only after moving more than 10 pixels from the press point.
				if (Math.Abs(YInit-e.Y)>10) scrolling=true;
				if (!scrolling) return;
				// Time is counted in tens of milliseconds. If no tick has passed, YInit is kept,
				// so this movement is added to the next event.
				double elapsed=(Environment.TickCount-anttime)/10;
				anttime=Environment.TickCount;
				if (elapsed==0) {
				} else {
					if (YInit!=e.Y || elapsed>10) {
						// Speed is positive when dragging upward, which scrolls down.
						speed=(YInit-e.Y)/elapsed;
						acumulativespeed=.0*speed+.0*acumulativespeed;
						if (Math.Sign(speed)!=Math.Sign(acumulativespeed)) acumulativespeed=speed;
						Refresh();
					}
					// Scrolls by the finger's movement, then tracks the new position so the next
					// delta is incremental.
					ListStart+=YInit-e.Y;
					YInit=e.Y;
					base.OnMouseMove (e);
				}
			}

			protected override void Dispose(bool disposing) {
				// The items own their preview bitmaps, which were created in WidgetManager_Load.
				foreach(Item i in Items) {
					if (i.image!=null) {
						i.image.Dispose();
					}
				}
				base.Dispose (disposing);
			}
		}
		/// <summary>
		/// Static and shared by all instances; it doubles once per process when the screen's
		/// shorter side exceeds 320, e.g. 480x640 gives 40.
		/// </summary>
		static public int minHeight=20;
		private static bool minHeightScaled=false;
		private MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private Lista lista;
		
		public string Value="";
		public WidgetManager(string value) {
			if (!minHeightScaled && Math.Min(Screen.PrimaryScreen.Bounds.Width,Screen.PrimaryScreen.Bounds.Height)>320) {
				minHeight*=2;
				minHeightScaled=true;
			}
			// Only the Cancel menu changes this result.
			DialogResult=DialogResult.OK;
			if (value!=null) Value=value;
			InitializeComponent();
			lista=new Lista();
			lista.Dock=System.Windows.Forms.DockStyle.Fill;
			Controls.Add(lista);
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		private System.ComponentModel.IContainer components = null;

		#region Windows Forms Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Cancel";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// WidgetManager
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "WidgetManager";
			this.Text = "Widget Manager";
			this.Load += new System.EventHandler(this.WidgetManager_Load);
			this.Closed += new System.EventHandler(this.WidgetManager_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		private void WidgetManager_Load(object sender, System.EventArgs e) {
			// The row text is the folder name; the preview image is optional.
			string[] folders=Directory.GetDirectories(WidgetsPath);
			for(int j=0; j<folders.Length; j++) {
				string folder=folders[j];
				
				string previewPath=folder+"\\preview.jpg";
				Image image=null;
				if (File.Exists(previewPath)) {
					image=new Bitmap(previewPath);
				}
				string text=new FileInfo(folder).Name;
				lista.Items.Add(new Lista.Item(text,image));
			}
			UpdateSelected();
		}

		public void UpdateSelected() {
			foreach(Lista.Item i in lista.Items) {
				// Wrapping both strings in commas matches whole names only: "Clock,Mail" selects
				// "Mail" but not "Mai".
				i.Selected=("," + Value + ",").IndexOf("," + i.text + ",")>=0;
			}
		}

		public void UpdateValue() {
			Value="";
			foreach(Lista.Item i in lista.Items) {
				if (i.Selected) {
					Value+=i.text+",";
				}
			}
			// Drops the trailing comma, e.g. "Clock,Mail," becomes "Clock,Mail".
			if (Value.Length>0) Value=Value.Substring(0,Value.Length-1);
		}

		private void WidgetManager_Closed(object sender, System.EventArgs e) {
			// Value is rebuilt on every close, Cancel included, so DialogResult tells whether it
			// applies.
			UpdateValue();
			lista.Dispose();
		}

		private void menuItem1_Click(object sender, System.EventArgs e) {
			DialogResult=DialogResult.Cancel;
			Close();
		}
	}
}
