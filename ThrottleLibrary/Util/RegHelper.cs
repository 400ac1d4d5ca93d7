/*
 * Reads and writes registry values addressed by one path of the form "root\subkey\...\valueName",
 * and lists the enabled Today items in display order. readKey splits the path at its last
 * backslash and asks getValue, which opens the subkey under a matching root and closes it again.
 * Paths with an unrecognised root fall back to Registry.GetValue. A missing value reads as an
 * empty string.
 */
#region Imports
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics;
#endregion

namespace ThrottleLibrary.Util
{
    public class RegHelper
    {
        public static object readKey(String key)
        {
            // For example, "HKEY_CURRENT_USER\Software\X\Name" splits into the key
            // "HKEY_CURRENT_USER\Software\X" and the value "Name". A path with no backslash, or
            // one only at index 0, is logged instead.
            int pos = key.LastIndexOf("\\");
            if (pos > 0)
            {
                String regkey = key.Substring(0, pos);
                string param = key.Substring(pos + 1);
                Object ret = getValue(regkey, param);
                if (ret != null)
                {
                    return ret;
                }
            }
            else
            {
                Debug.WriteLine("Registry entry could not be read: " + key);
            }
            // A missing key or value gives "" rather than null, so callers cannot tell it apart
            // from an empty string value.
            return "";
        }

        /// <summary>
        /// Registry.GetValue, but the key is closed again: Mono keeps the values of a key that is
        /// still open cached, and would never see another program's writes.
        /// </summary>
        private static object getValue(String regkey, String param)
        {
            foreach (RegistryKey root in new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine, Registry.ClassesRoot, Registry.Users })
            {
                // Root names such as "HKEY_LOCAL_MACHINE" are matched case-insensitively, followed
                // by a backslash.
                if (regkey.StartsWith(root.Name + "\\", StringComparison.OrdinalIgnoreCase))
                {
                    using (RegistryKey k = root.OpenSubKey(regkey.Substring(root.Name.Length + 1)))
                        return k == null ? null : k.GetValue(param, null);
                }
            }
            // Any other root prefix is left to Registry.GetValue to resolve.
            return Registry.GetValue(regkey, param, null);
        }

        /// <summary>
        /// This methods obtains the list of active Today plugins that can be used to build custom today panels.
        /// The list is in order, already.
        /// </summary>
        /// <returns></returns>
        public static List<String> getTodayPlugins()
        {
            // Each entry is a five-character sort prefix followed by the subkey name, and callers
            // receive it with the prefix still attached.
            List<String> items = new List<String>();
            RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Today\Items");
            foreach (String todayplugin in reg.GetSubKeyNames())
            {
                RegistryKey regtoday = reg.OpenSubKey(todayplugin);
                try
                {
                    // Only items with a "DLL" or "Dll" value are listed.
                    if ((regtoday.GetValue("DLL") != null) || (regtoday.GetValue("Dll") != null))
                    {
                        // A missing Enabled, Order or Type value throws inside the try, so that
                        // item is logged and skipped.
                        if (!regtoday.GetValue("Enabled").ToString().Equals("0"))
                        {
                            String order = regtoday.GetValue("Order").ToString();
                            // Order is left-padded to four digits so string sorting matches
                            // numeric order: "7" becomes "0007". Orders longer than four digits
                            // are not padded.
                            for (int i = order.Length; i < 4; i++)
                            {
                                order = "0" + order;
                            }
                            // Type "5" gets prefix "0" and every other type gets "1", so Type 5
                            // items sort first. For example, Type 5 with Order 12 becomes "00012"
                            // plus the name.
                            order = (regtoday.GetValue("Type").ToString().Equals("5") ? "0" : "1") + order;
                            items.Add(order + todayplugin);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Error reading today plugin " + todayplugin + " - " + ex.ToString(), "Exception");
                }
                // The subkey is closed whether or not reading it failed.
                if (regtoday != null)
                {
                    regtoday.Close();
                }
            }
            reg.Close();
            //Sort the existing ones.
            items.Sort();
            return items;
        }

        public static void setKey(String key, Object value)
        {
            // Unlike readKey, a path without a backslash throws here.
            String regkey = key.Substring(0, key.LastIndexOf("\\"));
            String param = key.Substring(key.LastIndexOf("\\") + 1);
            // The path must start with a root name that Registry.SetValue recognises.
            Microsoft.Win32.Registry.SetValue(regkey, param, value);
        }
    }
}
