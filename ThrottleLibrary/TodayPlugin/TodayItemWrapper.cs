using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ThrottleLibrary.Componentes;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.TodayPlugin
{
	/// <summary>
	/// A native Today item (HKLM\Software\Microsoft\Today\Items\name), loaded as the Today screen
	/// loads it: the DLL's InitializeCustomItem (ordinal 240) makes the item's window inside the
	/// launcher window, and the item gives its height when asked with
	/// WM_TODAYCUSTOM_QUERYREFRESHCACHE. An item whose DLL does not load is unavailable: it takes
	/// no height and shows nothing.
	/// </summary>
	public unsafe class TodayItemWrapper : IPlugin
	{
		private const uint WM_TODAYCUSTOM_QUERYREFRESHCACHE = 1267;
		private const int SW_HIDE = 0;
		private const int SW_SHOW = 5;
		private const int SRCCOPY = 0x00CC0020;

		private delegate IntPtr InitializeCustomItem(TODAYLISTITEM* ptli, IntPtr hwndParent);

		[DllImport("coredll")]
		private static extern IntPtr LoadLibrary(string lpFileName);

		[DllImport("coredll")]
		private static extern IntPtr GetProcAddress(IntPtr hModule, IntPtr ordinal);

		[DllImport("coredll")]
		private static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("coredll")]
		private static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);

		[DllImport("coredll")]
		private static extern int BitBlt(IntPtr hdcDest, int xDest, int yDest, int cxDest, int cyDest, IntPtr hdcSrc,
			int xSrc, int ySrc, int rop);

		[DllImport("coredll")]
		private static extern IntPtr SetParent(IntPtr child, IntPtr newParent);

		private string name;
		private IntPtr parent;
		private TODAYLISTITEM* tli = null;
		private IntPtr hwnd = IntPtr.Zero;
		private Bitmap shot;
		private bool visible = false;
		private int top;

		public TodayItemWrapper(string name, IntPtr parent)
		{
			this.name = name;
			this.parent = parent;
		}

		private int Width
		{
			get
			{
				PlatformAPIs.RECT rc;
				PlatformAPIs.GetClientRect(parent, out rc);
				return rc.right - rc.left;
			}
		}

		public override int Top
		{
			get { return top; }
			set
			{
				top = value;
				if (hwnd != IntPtr.Zero)
					PlatformAPIs.MoveWindow(hwnd, 0, top, Width, Height, true);
			}
		}

		public override int Height
		{
			get { return hwnd != IntPtr.Zero ? (int)tli->cyp : 0; }
		}

		public override IntPtr Handle
		{
			get { return hwnd; }
		}

		public override bool Visible
		{
			get { return visible && hwnd != IntPtr.Zero; }
		}

		/// <summary>
		/// Moves the item's window into the window of the given handle.
		/// </summary>
		public override void Reload(IntPtr handle)
		{
			parent = handle;
			if (hwnd != IntPtr.Zero)
			{
				SetParent(hwnd, parent);
				Top = top;
			}
		}

		public override void TakeShot()
		{
			if (hwnd == IntPtr.Zero)
				return;
			Bitmap bmp = new Bitmap(Width, Height);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				IntPtr hdc = g.GetHdc();
				IntPtr wdc = GetDC(hwnd);
				BitBlt(hdc, 0, 0, bmp.Width, bmp.Height, wdc, 0, 0, SRCCOPY);
				ReleaseDC(hwnd, wdc);
				g.ReleaseHdc(hdc);
			}
			Bitmap old = shot;
			shot = bmp;
			if (old != null)
				old.Dispose();
		}

		public override Bitmap Shot
		{
			get { return shot; }
		}

		public override void Show()
		{
			visible = true;
			if (hwnd != IntPtr.Zero)
				PlatformAPIs.ShowWindow(hwnd, SW_SHOW);
		}

		public override void Hide()
		{
			if (Visible)
				TakeShot();
			visible = false;
			if (hwnd != IntPtr.Zero)
				PlatformAPIs.ShowWindow(hwnd, SW_HIDE);
		}

		/// <summary>
		/// Asks the item for its height, as the Today screen polls it, and places and redraws its
		/// window.
		/// </summary>
		public override void RePaint()
		{
			if (hwnd == IntPtr.Zero)
				return;
			if (Visible)
				TakeShot();
			PlatformAPIs.SendMessage(hwnd, WM_TODAYCUSTOM_QUERYREFRESHCACHE, (IntPtr)tli, IntPtr.Zero);
			PlatformAPIs.MoveWindow(hwnd, 0, top, Width, Height, true);
		}

		/// <summary>
		/// Loads the item's DLL and makes its window; an item already loaded by another row is only
		/// moved.
		/// </summary>
		public override void Init(int top, PluginRow pr, ThrottleWindow tw)
		{
			this.top = top;
			if (hwnd != IntPtr.Zero)
			{
				Top = top;
				return;
			}
			RegistryKey item = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Today\\Items\\" + name);
			object dll = item != null ? (item.GetValue("DLL") ?? item.GetValue("Dll")) : null;
			IntPtr hinst = dll != null ? LoadLibrary(dll.ToString()) : IntPtr.Zero;
			IntPtr proc = hinst != IntPtr.Zero ? GetProcAddress(hinst, (IntPtr)240) : IntPtr.Zero;
			if (proc == IntPtr.Zero)
			{
				Debug.WriteLine("Today item " + name + " is not available: " + dll);
				return;
			}
			if (tli == null)
				tli = (TODAYLISTITEM*)Marshal.AllocHGlobal(sizeof(TODAYLISTITEM));
			*tli = new TODAYLISTITEM();
			Copy(name, &tli->szName.FixedElementField, 32);
			Copy(dll.ToString(), &tli->szDLLPath.FixedElementField, 260);
			tli->tlit = Convert.ToInt32(item.GetValue("Type", 0));
			tli->dwOrder = Convert.ToUInt32(item.GetValue("Order", 0));
			tli->grfFlags = Convert.ToUInt32(item.GetValue("Options", 0));
			tli->fEnabled = true;
			tli->hinstDLL = hinst;
			InitializeCustomItem init = (InitializeCustomItem)Marshal.GetDelegateForFunctionPointer(proc, typeof(InitializeCustomItem));
			hwnd = init(tli, parent);
			tli->hwndCustom = hwnd;
			RePaint();
		}

		/// <summary>
		/// Copies s into a fixed wide-character field of size chars, always ending it with 0.
		/// </summary>
		private static void Copy(string s, char* field, int size)
		{
			int i = 0;
			for (; i < s.Length && i < size - 1; i++)
				field[i] = s[i];
			field[i] = '\0';
		}

		/// <summary>
		/// Sends the message the keys "msg", "wparam" and "lparam" give (numbers) to the item's
		/// window; wparam and lparam default to 0.
		/// </summary>
		public override void SendMessage(Dictionary<string, string> arguments)
		{
			if (hwnd == IntPtr.Zero)
				return;
			IntPtr wparam = (IntPtr)(arguments.ContainsKey("wparam") ? int.Parse(arguments["wparam"]) : 0);
			IntPtr lparam = (IntPtr)(arguments.ContainsKey("lparam") ? int.Parse(arguments["lparam"]) : 0);
			PlatformAPIs.SendMessage(hwnd, uint.Parse(arguments["msg"]), wparam, lparam);
		}
	}
}
