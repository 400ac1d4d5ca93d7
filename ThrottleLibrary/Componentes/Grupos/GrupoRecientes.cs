/*
 * Builds the components for a group of recently used programs. ReadRegistry lists files from
 * numbered values under the CurrentUser TaskSwitch registry key. LoadComponentes turns each file
 * into a plain file icon or, when the group's XML node has child nodes, into components expanded
 * from those children used as a template. The constructor imports the node into
 * ThrottleWindow.Instance.dummydoc and loads at once. The loaded list is kept in `last`, so
 * DeteccionDeCambios can read the registry again and ask the container to Reload when the list
 * differs.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ThrottleLibrary.Componentes.Model;
using System.Collections;
using System.IO;
using System.Diagnostics;
using ThrottleLibrary.Util;
using Microsoft.Win32;


namespace ThrottleLibrary.Componentes.Grupos
{
    public class GrupoRecientes : Grupos.IGrupo,IDisposable
    {
        public Container tw;
        public FileSystemInfo[] last;
        public List<AbsComponente> componentes;
        protected XmlNode xn;
        private String name;
        private Dummy myDummy = new Dummy();
        
        public void addParent( Container tw)
        {
            this.tw = tw;
        }

        public void Dispose()
        {
            this.componentes = null;
            this.myDummy.Dispose();
        }

        private Hashtable skip = new Hashtable();
        public GrupoRecientes(XmlNode xn, Container tw)
        {
           addParent(tw);
           // The imported copy belongs to the shared dummydoc and is what GetComponentsForApp
           // clones its templates from. The node passed in is only read for its name attribute.
           this.xn = ThrottleWindow.Instance.dummydoc.ImportNode(xn, true);
            if (xn != null)
            {
                loadChildren(xn);
            }
        }

        public void Update() 
        {
      
        }



        protected void loadChildren(XmlNode xn)
        {

            if (xn.Attributes["name"] != null) { this.name = xn.Attributes["name"].InnerText; }

            LoadComponentes();
           

           


        }
        private void LoadComponentes()
        {

            this.componentes = new List<AbsComponente>();
            last = GrupoRecientes.ReadRegistry();

            int index = 0;
            // Each file keeps its position in the registry list as index, which templates see as
            // #@Index#.
            foreach (FileSystemInfo fi in last)
            {
                // Without template children, each file gets a large shell icon titled with its
                // name less the extension, so notes.exe is shown as notes.
                if (this.xn.HasChildNodes)
                    componentes.AddRange(
                        GetComponentsForApp(fi,index++));
                else
                    componentes.Add(new IconoFichero(
                        ShellIcon.GetLargeIcon(fi.FullName),
                        fi.FullName,
                        fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length), fi, tw));

            }

        }
        public static FileSystemInfo[] ReadRegistry() 
        {
            ArrayList taskswitch = new ArrayList();
            Object o ="";
            int n = 0;
            // One open key for the whole list, closed again: Mono keeps an open key's values cached.
            using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Shell\TaskSwitch"))
            while (o != null)
            {
                // Values are named 0, 1, 2 and so on. Reading stops at the first number that has
                // no value, or after one pass when the key is missing.
                o = k == null ? null : k.GetValue("" + n);
                // An empty value is skipped but does not end the loop, so later numbers are still
                // read.
                if (o != null && !o.ToString().Equals(""))
                {
                    try
                    {
                        // A path that FileInfo rejects is dropped without notice, so the result
                        // can be shorter than the number of values read.
                        taskswitch.Add(new FileInfo(o.ToString()));
                    }
                    catch (Exception) { }
                }
                n++;
            }
            return (FileInfo[])taskswitch.ToArray(Type.GetType("System.IO.FileInfo"));
        
        }
        public List<AbsComponente> GetComponentsForApp(FileSystemInfo app,int index)
        {
            // Template text may contain #@Key# for any key here; for example, #@Name# becomes the
            // file name without its extension.
            Dictionary<String, String> info = new Dictionary<string, string>();
            info["Parameters"]="";
            info["Execute"] = app.FullName;
            info["Name"] = app.Name.Substring(0, app.Name.Length - app.Extension.Length);
            info["Tittle"] = info["Name"];
            info["Icon"] = "";
            info["Index"] = "" + index;
            
            XmlNodeList xnl = xn.ChildNodes;
            // The shallow clone collects the expanded children, so FlowStatements.Filter receives
            // them as one child list.
            XmlNode templatenode = xn.CloneNode(false);
            try
            {
                foreach (XmlNode xx in xnl)
                {
                    String xml = xx.InnerXml;
                    XmlNode nxx = xx.CloneNode(false);
                    foreach (String key in info.Keys)
                    {
                        foreach (XmlAttribute xa in nxx.Attributes)
                        {

                            // Attributes are rewritten on the shallow clone, while the inner
                            // markup is rewritten as a string and parsed back when it is assigned
                            // below.
                            xa.InnerText = xa.InnerText.Replace("#@" + key + "#", info[key]);

                        }
                        xml = xml.Replace("#@" + key + "#", info[key]);

                    }
                    // Values are inserted as raw markup, so a name containing < or & can make this
                    // assignment throw. The catch logs the error, and the template children after
                    // it are not added for this file.
                    nxx.InnerXml = xml;
                    templatenode.AppendChild(nxx);
                }
            }
            catch(Exception e1)
            {
                Debug.WriteLine(""+e1);
            }
            List<XmlNode> nodelist = FlowStatements.Filter(templatenode.ChildNodes,Config.Current);
            List<IGrupo> groups;
            return Tools.GetComponents(nodelist, tw,out groups);
        }

        public List<AbsComponente> getComponentes()
        {
           
            return this.componentes;

        }

       

        public void DeteccionDeCambios() {
           
            // The comparison is by FullName and position, so the same files in a new order also
            // count as a change.
            FileSystemInfo[] recientes = GrupoRecientes.ReadRegistry();
                
            bool nochanges = true;
            
            //comparar
            if (recientes.Length == last.Length)
            {
                for (int i = 0; i < last.Length && nochanges!=false; i++)
                {
                    // The loop ends at the first mismatch.
                    nochanges = recientes[i].FullName == last[i].FullName;
                }
            }
            else
            {
                nochanges = false;
            }
               
                
            //load if neccesary
            if (!nochanges)
            {
                // `last` is only reassigned by LoadComponentes, so this keeps reporting a change
                // until the components are loaded again.
                Debug.WriteLine("Recent Aplications changed!");
                if(tw != null)
                tw.Reload();
            }
        
        }

        public Dummy getDummy()
        {
            return this.myDummy;
        }
    }
}
