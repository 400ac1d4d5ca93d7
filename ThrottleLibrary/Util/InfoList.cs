/*
 * Keeps named string values that notify listeners when they change. VariableHolder stores one
 * string and raises Changed with its current value. InfoList is a table of rows, each mapping keys
 * to holders, that buffers cell changes and clearing until Commit fires the events on the
 * ListenerPool's thread. Variables is a static name-to-holder registry that creates holders on
 * first lookup and resolves three-part references into InfoList cells.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using ThrottleLauncher.PluginFrameWork;

namespace ThrottleLibrary.Util
{
	public class VariableHolder : Changeable
	{
		/// <summary>
		/// Add and remove lock on the holder, so subscriptions from several threads do not lose
		/// handlers.
		/// </summary>
		private ThrottleChangedEventHandler changedHandlers;
		internal ListenerPool ListenerPool;

		public event ThrottleChangedEventHandler Changed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				changedHandlers += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				changedHandlers -= value;
			}
		}

		/// <summary>
		/// Starts empty, so setting an empty string without force raises no event.
		/// </summary>
		internal string value = "";
		
		internal VariableHolder()
		{
		}
		
		public void RaiseChange()
		{
			if (changedHandlers != null)
			{
				changedHandlers(this, new ThrottleChangedEventsArgs(this.GetValue()));
			}
		}

		/// <summary>
		/// Raises Changed only when the string differs or force is set; setting "5" twice fires
		/// once.
		/// </summary>
		public virtual void SetValue(string s, bool force)
		{
			if (s != value || force)
			{
				value = s;
				RaiseChange();
			}
		}


		/// <summary>
		/// Commit on an InfoList reads this pool, so it must be registered before the first Commit.
		/// </summary>
		public void RegisterUpdate(ListenerPool lp)
		{
			this.ListenerPool = lp;
		}
		public void UnregisterUpdate(ListenerPool lp)
		{
		}
		public virtual object GetValue()
		{
			return value;
		}
	}

	public class InfoList : VariableHolder, Store
	{
		/// <summary>
		/// Set when a key is added or the table is cleared; Commit then raises the list's own
		/// Changed once.
		/// </summary>
		private bool CommitPending = false;

		/// <summary>
		/// Existing cells whose value changed since the last commit, each listed once, guarded by a
		/// lock on the list.
		/// </summary>
		private List<VariableHolder> ChangedList = new List<VariableHolder>();

		private List<Dictionary<string, VariableHolder>> contents = new List<Dictionary<string, VariableHolder>>();

		/// <summary>
		/// Rows removed by Clear, kept so Set can reuse a key's holder and its subscribers from the
		/// same row index until Commit discards them.
		/// </summary>
		private List<Dictionary<string, VariableHolder>> contentsPendingCommit = new List<Dictionary<string, VariableHolder>>();

		public InfoList()
			: base()
		{
		}

		public int Count()
		{
			return contents.Count;
		}

		/// <summary>
		/// Returns null for a row past the end, but a missing key throws from the dictionary
		/// indexer.
		/// </summary>
		public VariableHolder GetHolder(int row, string key)
		{
			if (contents.Count <= row)
			{
				return null;
			}
			return contents[row][key];
		}

		public string Get(int row, string key)
		{
			return (string) contents[row][key].GetValue();
		}

		public void addRow()
		{
			contents.Add(new Dictionary<string, VariableHolder>());
		}

		public void Set(int row, string key, string value)
		{
			this.Set(row, key, value, false);
		}

		/// <summary>
		/// Rows grow one at a time: with 2 rows, row 2 appends a new row and row 3 throws. A null
		/// value becomes an empty string.
		/// </summary>
		public void Set(int row, string key, string value, bool force)
		{
			if(value == null) value = string.Empty;
			if (row > Count())
				throw new IndexOutOfRangeException("Row "+row+" out of bounds");

			if (row == Count())
				addRow();

			Dictionary<string,VariableHolder> dic = contents[row];
			Dictionary<string,VariableHolder> dicPending = (contentsPendingCommit.Count > row) ? contentsPendingCommit[row] : null;
				
			//Checking if the holder already exist and try to retreive from the commit pending queue
			if(!dic.ContainsKey(key) && dicPending != null && dicPending.ContainsKey(key))
			{
				dic[key] = dicPending[key];
				dicPending.Remove(key);
			}

			// Cells created here are InfoListHolders, whose SetValue raises nothing, so the cell
			// event waits in ChangedList until Commit.
			if (dic.ContainsKey(key))
			{
				if ((dic[key].GetValue() as string) != value || force)
				{
					dic[key].SetValue(value, force);
					lock (ChangedList)
					{
						if (!ChangedList.Contains(dic[key]))
						{
							ChangedList.Add(dic[key]);
						}
					}
				}
			}
			else
			{
				// A new key changes the table's shape, so only the list-level event is scheduled,
				// not a cell event.
				dic[key] = new InfoListHolder();
				dic[key].SetValue(value, force);
				CommitPending = true;
			}
		}

		public void Clear()
		{
			contentsPendingCommit.AddRange(contents);
			contents.Clear();
			CommitPending = true;
		}


		/// <summary>
		/// Runs DoCommit on the ListenerPool's thread, marshalling through Invoke when called from
		/// another thread.
		/// </summary>
		public void Commit()
		{
			if (ListenerPool.InvokeRequired)
			{
				ListenerPool.Invoke(new PlatformAPIs.VoidDelegate(DoCommit));
			}
			else
			{
				DoCommit();
			}
		}

		/// <summary>
		/// Order: discard cleared rows and raise the list's Changed, then raise each queued cell's
		/// Changed and empty the queue.
		/// </summary>
		internal void DoCommit()
		{
			if (CommitPending)
			{
				if (contentsPendingCommit.Count > 0) //freeing memory
				{
					foreach (Dictionary<string, VariableHolder> dic in contentsPendingCommit)
					{
						foreach (string key in dic.Keys)
						{
							dic[key].UnregisterUpdate(ListenerPool);
						}
					}
					contentsPendingCommit.Clear();
				}
				CommitPending = false;
				RaiseChange();
			}

			lock (ChangedList)
			{
				foreach (VariableHolder holder in ChangedList)
				{
					holder.RaiseChange();
				}
				ChangedList.Clear();
			}
		}

		#region Override de VariableHolder

		/// <summary>
		/// The list holds no string, so assignments are ignored; GetValue hands out the list
		/// itself, so Changed carries it.
		/// </summary>
		public override void SetValue(string s, bool force)
		{
		}
		public override object GetValue()
		{
			return this;
		}

		#endregion

		/// <summary>
		/// Cell holder that only stores the value; its event is raised later by DoCommit.
		/// </summary>
		private class InfoListHolder : VariableHolder
		{
			internal InfoListHolder() : base()
			{}

			public override void SetValue(string s, bool force)
			{
				if (s != value || force)
				{
					value = s;
				}
			}
		}

		public override string ToString()
		{
			return contents.ToString();
		}
	}

	public class Variables : Dictionary<String,VariableHolder>
	{
		/// <summary>
		/// Single shared registry used by all the static members.
		/// </summary>
		private static Variables inst = new Variables();
		private static Variables Instance
		{
			get
			{
				return inst;
			}
		}

		public static void Set(string s, string value)
		{
			Set(s, value, false);
		}

		/// <summary>
		/// Registers only when the name is free; an existing holder is kept and the argument
		/// ignored.
		/// </summary>
		public static void Set(string s, VariableHolder value)
		{
			if (!Instance.ContainsKey(s))
			{
				Instance.Add(s, value);
			}
		}

		/// <summary>
		/// Creates the holder through Get if the name is unknown.
		/// </summary>
		public static void Set(string s, string value, bool force)
		{
			Variables.Get(s).SetValue(value, force);
		}

		public static bool Exists(string s)
		{
			return Instance.ContainsKey(s);
		}

		/// <summary>
		/// Unknown names are created and stored on first lookup. A name splitting on '[', ']' and
		/// ',' into exactly three parts is read as a cell reference: "list[0, title" gives row 0
		/// and key "title" after the key's first character is dropped. If the first part names an
		/// InfoList, its cell holder is returned, or a fresh unstored holder when the row or key is
		/// missing.
		/// </summary>
		public static VariableHolder Get(string s)
		{
			if (s == null)
			{
				return null;
			}
			if (!Exists(s))
			{
				string[] split = s.Split(new char[] { '[', ']', ',' });
				if (split.Length == 3)
				{
					// This lookup itself registers the first part as a plain holder if that name
					// is unknown.
					VariableHolder vh = Variables.Get(split[0]);
					if (vh is InfoList)
					{
						VariableHolder cell = null;
						try
						{
							cell = (vh as InfoList).GetHolder(int.Parse(split[1]), split[2].Substring(1));
						}
						catch (Exception e)
						{
							System.Diagnostics.Debug.WriteLine("Exception: " + e);							
						}
						if (cell == null)
						{
							cell = new VariableHolder();
						}
						return cell;
					}
				}
				Instance.Add(s, new VariableHolder());
			}
			return Instance[s];
		}
	}
}
