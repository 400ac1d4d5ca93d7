using System;
using System.Collections.Generic;
using System.Drawing;
using ThrottleLibrary.Componentes;

namespace ThrottleLibrary.TodayPlugin
{
	/// <summary>
	/// Base Plugin abstract class, it is needed for using Today Plugins and it is mandatory for compiling
	/// the not Abstracted methods must be overriden
	/// </summary>
	abstract public class IPlugin
	{
		/// <summary>
		/// Gets and sets the top coordinate inside the window
		/// </summary>
		public abstract int Top
		{
			get;
			set;
		}


		/// <summary>
		/// Gets de distance in pixels of the plugins height from the top 
		/// coordinate
		/// </summary>
		public abstract int Height
		{
			get;
		}

		/// <summary>
		/// Gets the windows HWND handle
		/// </summary>
		public abstract IntPtr Handle
		{
			get;

		}



		/// <summary>
		/// Returns wheter it is visible in the row
		/// </summary>
		public abstract bool Visible
		{
			get;
		}

		/// <summary>
		/// Reloads using the new windows HANDLE
		/// </summary>
		/// <param name="handle">Window Handle</param>
		public abstract void Reload(IntPtr handle);


		/// <summary>
		/// Take a shot of the plugin
		/// </summary>
		public abstract void TakeShot();
		/// <summary>
		/// Gets the image of the Today Screen.
		/// <br/>TakeShot should have been called before
		/// </summary>
		public abstract Bitmap Shot
		{
			get;

		}


		/// <summary>
		/// Shows itselft and draw again
		/// </summary>
		public abstract void Show();

		/// <summary>
		/// Hides itselft and draw again
		/// </summary>
		public abstract void Hide();

		/// <summary>
		/// Takes the Shot, and then calls for redraw both of itselft and the Row
		/// </summary>
		public abstract void RePaint();
		
		/// <summary>
		/// This method will be called to load the plugin DLL, and to show it
		/// <br/>this method is called before the first <code>Show</code>
		/// </summary>
		/// <param name="top">the top coordinate</param>
		/// <param name="pr">Contains the Row instance</param>
		public abstract void Init(int top, PluginRow pr, ThrottleWindow tw);

		/// <summary>
		/// Deliver messages to either the plugin or the Row, the keys must be
		/// specified
		/// </summary>
		/// <param name="arguments"></param>
		public abstract void SendMessage(Dictionary<String,String> arguments);
		

	}
}
