/*
 * Keeps a registry of named procedures built from XML nodes and runs them with positional
 * arguments. Add stores a procedure under the node's name attribute, reading an optional
 * comma-separated parameters list and a mode, and Get looks it up. Execute puts each argument in
 * place of its #@name# placeholder in a shallow clone of the node. It then runs every action child
 * that passes the flow-statement filter, either on the calling thread or on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using ThrottleLibrary.util;
using ThrottleLibrary.Util;
using System.Threading;

namespace ThrottleLibrary.Componentes.Events
{
	public class Procedure
	{
		private enum MODE
		{ 
			Threaded,
			Inline
		}
		#region Static members
		private static Dictionary<string, Procedure> instances = new Dictionary<string, Procedure>();

		public static void Add(XmlNode xn)
		{			
			// Indexer assignment, so a second node with the same name replaces the first instead
			// of throwing.
			instances[xn.Attributes["name"].InnerText] = new Procedure(xn);
		}

		public static Procedure Get(string name)
		{
			if (!instances.ContainsKey(name)) return null;

			return instances[name];
		}
		#endregion
		private XmlNode xn;
		private MODE mode = MODE.Inline;
		/// <summary>
		/// Positional: the i-th name is filled from values[i] in Execute, and empty entries such as
		/// the middle of "a,,b" still use up a position.
		/// </summary>
		private string[] Params = new string[]{};


		private Procedure(XmlNode xn)
		{
			try
			{
				this.xn = DummyXML.ImportNode(xn);
				if(xn.Attributes["parameters"] != null) 
				{
					Params = xn.Attributes["parameters"].InnerText.Split(',');
				}
				if(xn.Attributes["mode"] != null)
				{
					// The parse ignores case, so mode="threaded" works; an unknown value throws
					// inside the try and leaves the Inline default.
					mode = (MODE)Enum.Parse(typeof(MODE), xn.Attributes["mode"].InnerText,true);	
				}
			}
			catch(Exception)
			{ }
		}

		public void Execute(string[] values)
		{
			// The work is wrapped in a delegate so the same body can run inline or be handed to a
			// thread.
			ThreadStart s = delegate()
			{
			
				//Look for variables
				XmlNode clon = xn.CloneNode(false);
				// Attributes of the clone are edited one by one, while the children are edited as
				// one XML string and parsed back afterwards; e.g. Params {"x"} and values {"5"}
				// turn "#@x#" into "5".
				string actionXml = xn.InnerXml;
				int pos =0;
				// If values is shorter than Params, indexing throws and every placeholder not yet
				// replaced stays as written.
				try
				{
					foreach(string param in Params)
					{
						if(param.Length > 0)
						{
							foreach(XmlAttribute attr in clon.Attributes)
							{
								attr.InnerText = attr.InnerText.Replace("#@"+param+"#",values[pos]);
							}
							actionXml = actionXml.Replace("#@"+param+"#",values[pos]);
						}
						pos++; //This is in case the param value has not been inserted
					}
				}
				catch(Exception)
				{}
				// Assigning InnerXml reparses the text, so a substituted value that contains
				// markup becomes nodes.
				clon.InnerXml = actionXml;
				//End variables					
				foreach(XmlNode node in FlowStatements.Filter(clon.ChildNodes,Config.Current))
				{
					if(node.Name == "action") 
					{						
						// Each action gets a fresh, empty variable dictionary.
						new Action(node,Config.Current).Execute(new Dictionary<string,string>());
					}
				}				
			};
			switch(mode)
			{
				case MODE.Inline:
					s();
					break;
				case MODE.Threaded:
					Debug.WriteLine("Running threaded procedure called ");
					Thread t = new Thread(s);
					// Execute returns at once, and the thread does not keep the process alive.
					t.IsBackground = true;
					t.Start();
					break;
			}
			
		}



	}
}
