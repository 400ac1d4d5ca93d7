/*
 * Expands text containing placeholders written as "#$Kind,arg,op,opArg#" and builds the Changeable
 * behind each placeholder. pReplaceSpecial splits on '#' and rejoins nested placeholders. It asks
 * getValue for a Changeable per placeholder, applies the optional operation (a SystemState date
 * format, intervals, bool, mod, map or exists), concatenates the text, and returns the changeables
 * it used. Both public ReplaceSpecial overloads first pass the text through Config.Current.parse
 * and Tools.ParsePath, and one also registers the changeables with a ListenerPool. Escaped commas
 * "\," are hidden behind temporary tokens so that splitting on commas leaves them intact.
 */
#region Imports
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.WindowsMobile.Status;
#endregion

namespace ThrottleLibrary.Util
{
    public class StateHelper
    {
		/// <summary>
		/// Orders file names by the part before the last dot, numerically when both parts parse as
		/// integers. For example, "9.png" sorts before "10.png". Otherwise the stripped names are
		/// compared as strings, and a leading dot is not treated as an extension.
		/// </summary>
		private class FilesComparer : IComparer <String> 
		{
			
			int IComparer<String>.Compare (String aa, String bb)
			{
				int dotpos = aa.LastIndexOf('.');
				if(dotpos >0)
				{
					aa = aa.Substring(0, dotpos);
				}
				dotpos = bb.LastIndexOf('.');
				if(dotpos>0)
				{
					bb = bb.Substring(0, dotpos);
				}
				try
				{
					int a = int.Parse(aa);
					int b = int.Parse(bb);
					return a.CompareTo(b);
					
					
				}
				catch(Exception e)
				{
					return aa.CompareTo(bb);
				}
			}
		}
        public static Changeable getValue(String s, out String operation, out String argument)
        {
            Changeable c = null;

            // Escaped commas become "%%%%" so they do not split fields. Only argument turns them
            // back into commas; sarg and op keep "%%%%".
            s = s.Replace("\\,", "%%%%");
            // For example, "Registry,HKEY_CURRENT_USER\X\Y,date,HH:mm" gives the key in sarg, op
            // "date" and arg "HH:mm". These become the RegistryListener's type and format.
            String[] vals = s.Split(new char[] { ',' });
            String sarg = vals.Length > 1 ? vals[1] : null;
            String op = vals.Length > 2 ? vals[2] : null;
            String arg = vals.Length > 3 ? vals[3] : null;
            operation = op;
            argument = arg;
            if (argument != null)
            {
                argument = argument.Replace("%%%%", ",");
            }
            // Every field after "Date" is rejoined with commas to form the format. Plain "Date"
            // instead gives a fixed text: the current UTC file time when parsed.
            if (vals[0].StartsWith("Date") || vals[0].StartsWith("date"))
            {
                sarg = "";
                if (vals.Length > 1)
                {
                    for (int i = 1; i < vals.Length; i++)
                    {
                        sarg += "," + vals[i];
                    }
                    c = new DateListener(sarg.Substring(1));
                }
                else
                {
                    c = new DummyChangeable(DateTime.Now.ToFileTimeUtc().ToString());
                }

            }
            else
                if (vals[0].StartsWith("Registry") || vals[0].StartsWith("reg"))
                {
                    c = new RegistryListener(sarg, op, arg);
                }
                else
                    if (vals[0].StartsWith("Variable"))
                    {
                        c = Variables.Get(sarg);
                    }
                    else
                        if (vals[0].StartsWith("SystemState"))
                        {
                            c = new SystemPropertyWrapper(vals[1]);
                        }
                        else
                            if (vals[0].StartsWith("Update"))
                            {
                                // "Update" yields no changeable, so pReplaceSpecial adds no text
                                // for it.
                                return null;
                            }
                      else
                            if (vals[0].StartsWith("ListFiles"))
                            {
                                // vals[1] is the folder and an optional vals[2] the search
                                // pattern. The sorted names are joined by commas into a fixed
                                // value that is not watched for later changes. A read failure
                                // gives "".
                                String ret = "";
                                List<String> files = new List<String>();
				try
				{
				              FileSystemInfo[] fis;
				                if (vals.Length > 2)
				                {
				                    fis = new DirectoryInfo(Tools.ParsePath(vals[1])).GetFileSystemInfos(vals[2]);
				                }
				                else
				                {
				                    fis = new DirectoryInfo(Tools.ParsePath(vals[1])).GetFileSystemInfos();
				                }
				
				                foreach (FileSystemInfo fi in fis)
				                {
				                    files.Add(fi.Name);
				                }
				                files.Sort(new FilesComparer());  //Ordering the list neatly!
				                foreach (String fi in files)
				                {
				                    ret += fi + ",";
				                }
				
				}
				catch(Exception ex)
				{
					System.Diagnostics.Debug.WriteLine("Could not read folder "+Tools.ParsePath(vals[1]));
				}
                                c = new DummyChangeable(ret.Length > 0 ? (ret.Substring(0, ret.Length - 1)) : "");
                            }
                            else
                                if (vals[0].StartsWith("Value"))
                                {
                                    // The literal text is still expanded again by DummyChangeable,
                                    // so it may contain placeholders.
                                    c = new DummyChangeable(vals[1].ToString());
                                }
                                else
                                    if (vals[0].StartsWith("Expresion") || vals[0].StartsWith("Expression"))
                                    {
                                        // The format is optional; without it the result uses its
                                        // default text.
                                        c = new ExpresionChangeable(vals[1], vals.Length > 2 ? vals[2] : null);
                                    }
            // A kind that matches no prefix returns null, and so does "Update".
            return c;
        }


        static Object pReplaceSpecial(String s, out List<Changeable> changeable, Boolean recursive)
        {
            // Text without '#' is returned unchanged with an empty list; null returns null.
            if(s == null || s.IndexOf('#') < 0)
            {
				changeable = new List<Changeable>();
				return s;
            }
			
            if (!recursive)
            {
                // Escaped commas stay hidden as "@@@@@" for the whole pass and come back as plain
                // commas at the end. Every caller in this file passes false.
                s = s.Replace("\\,", "@@@@@");
            }
            String ret = "";
            String[] entries = s.Split(new char[] { '#' });
            changeable = new List<Changeable>();
            Changeable c;
            String op = null;
            String arg = null;


            // This rejoins nested placeholders. For example, "A#$Expression,#$Variable,N#*2#B"
            // splits into "A", "$Expression,", "$Variable,N", "*2" and "B". Entries 2 and 3 fold
            // into entry 1 as "$Expression,#$Variable$$$$$N#*2", with the inner commas escaped so
            // the outer comma split keeps them, and "B" stays literal.
            for (int i = 0; i < entries.Length; i++)
            {
                /*
                 * Tests if a "$" appeared mid string (after a #!) and joins it correctly
                 * This can happen for "Valu$e", "${Variable,ABC}", etc.
                 * */
                if (entries[i].StartsWith("$"))
                {
                    int start = i;
                    String joined = entries[i].Substring(1);
                    int embededsplit = 0;
                    i++;
                    for (; i < entries.Length && (entries[i].StartsWith("$") || embededsplit > 0); i++)
                    {
                        if (entries[i].StartsWith("$"))
                        {
                            embededsplit++;
                            //Remove the ", they will get in the way otherwise
                            entries[i] = entries[i].Replace(",", "$$$$$");
                        }
                        else
                        {
                            embededsplit--;
                        }
                        joined += "#" + entries[i];
                        entries[i] = "";

                    }
                    entries[start] = "$" + joined;

                }
            }

            //Evaluate different entries
            foreach (String entry in entries)
            {
                // Only entries starting with "$" are placeholders. All others, including entries
                // emptied by the rejoin, are copied as they are.
                if (entry.StartsWith("$"))
                {
                    c = getValue(entry.Substring(1), out op, out arg);
                    // A null changeable adds no text and is not tracked.
                    if (c != null)
                    {
                        
                        if (op != null)
                        {
							
                            if (entry.StartsWith("$SystemState") && op.StartsWith("date"))
                            {
                                try
                                {
                                    // The SystemState value is read as an 8-byte file time and
                                    // formatted with arg. On failure the entry adds no text, but c
                                    // is still tracked before the continue skips the common Add
                                    // below.
                                    long dat = BitConverter.ToInt64((Byte[])c.GetValue(), 0);
                                    DateTime d = DateTime.FromFileTime(dat);
                                    ret += d.ToString(arg);
                                    changeable.Add(c);
                                }
                                catch (Exception ex)
                                {
                                    ret = ret == null ? "" : ret;
                                    changeable.Add(c);
                                }
                                continue;
                            }

                            if (op.Equals("intervals"))
                            {
                                try
                                {
                                    int val = int.Parse(c.GetValue().ToString());
                                    int interval = int.Parse(arg);
                                    // This rounds up to a multiple of the interval. For example,
                                    // 47 with interval 10 gives ceil(4.7) = 5, so "50", while 40
                                    // stays "40". A parse failure is logged and adds no text.
                                    ret += ((int)Math.Ceiling(val / (double)interval) * interval);

                                }
                                catch (Exception ex1)
                                {
                                    System.Diagnostics.Debug.WriteLine("Data date transformation: " + ex1, "Exception");
                                }

                            }
                            else
                            {
                                 if (op.StartsWith("bool"))
                                {
                                    // A nonzero value gives "True" and zero gives "False".
                                    // Non-numeric text throws out of this method, since no catch
                                    // surrounds it.
                                    ret += (0 != int.Parse(c.GetValue().ToString())) + "";
                                }
                                else
                                {
                                    if (op.StartsWith("mod"))
                                    {
                                        int val = int.Parse(c.GetValue().ToString());
                                        int divisor = int.Parse(arg);
                                        // For example, 17 with divisor 5 gives "2". A zero divisor
                                        // or non-numeric text throws out of this method.
                                        ret += (val % divisor) + "";
                                    }
                                    else
                                    {
                                        if (op.StartsWith("map"))
                                        {
                                            // The first and last characters of arg are stripped,
                                            // and the rest is split into "key-value" pairs
                                            // separated by '|'. With "[0-Off|1-On|default-?]",
                                            // value "1" gives "On" and "7" gives "?". Pairs are
                                            // checked in order, so a "default" placed earlier wins
                                            // over a later exact key.
                                            String[] splits = arg.Substring(1, arg.Length - 2).Split(new char[] { '|' });
                                            Object o = c.GetValue();
                                            if (o == null)
                                            {
                                                o = "";

                                            }
                                            bool found = false;
                                            foreach (String split in splits)
                                            {
                                                String[] keyvalue = split.Split(new char[] { '-' });
                                                if (keyvalue[0].Equals(o.ToString()))
                                                {
                                                    found = true;
                                                    ret += keyvalue[1];
                                                    break;
                                                }
                                                else
                                                {
                                                    if (keyvalue[0].Equals("default"))
                                                    {
                                                        found = true;
                                                        ret += keyvalue[1];
                                                        break;
                                                    }
                                                }

                                            }
                                            if (!found)
                                            {
                                                // With no match and no default, the raw value is
                                                // appended.
                                                ret += o;
                                            }

                                        }
                                        else
                                        {
                                            if (op.StartsWith("exists"))
                                            {
                                                // This gives "True" when the value is non-null and
                                                // its text is non-empty.
                                                ret += (c.GetValue() != null && !c.GetValue().ToString().Equals("")) + "";
                                            }
                                            else
                                            {
                                                // Any other operation name appends the plain value.
                                                ret += c.GetValue();
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // A null value throws here and is only logged, so no text is
                                // added.
                                ret += c.GetValue().ToString();
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Debug.WriteLine("Default value:" + ex);

                            }
                        }
                        // Every non-null changeable reached here is tracked, even when its
                        // operation produced no text.
                        changeable.Add(c);
                    }
                }
                else
                {
                    ret += entry;
                }
            }
            if (!recursive)
            {
                // The backslash of each escaped comma is dropped, so "a\,b" comes out as "a,b".
                return ret.Replace("@@@@@", ",");
            }
            else
            {
                return ret;

            }

        }
        //Same as the above, without the list
        public static Object ReplaceSpecial(String s)
        {
            List<Changeable> pchangeable;

            // The dependency list is discarded, so nothing is registered for updates.
            return pReplaceSpecial(Tools.ParsePath(Config.Current.parse(s)), out pchangeable, false);
        }
        //Same as the above, same as below, but registers for updates
        public static Object ReplaceSpecial(String s, out List<Changeable> changeable, ListenerPool lp)
        {
            // Changeables are registered only when a pool is given. Each placeholder occurrence
            // has its own changeable, so a repeated placeholder registers twice.
            Object o = pReplaceSpecial(Tools.ParsePath(Config.Current.parse(s)), out changeable, false);
            if (lp != null)
            {
                foreach (Changeable c in changeable)
                {
                    c.RegisterUpdate(lp);
                }
            }
            return o;
        }


    }
}
