/*
 * Sets up a debug log file next to the executable, reads the theme setup folder from the registry
 * and opens the main form with a configuration name taken from the first argument, or "config" if
 * there is none. Any failure during loading or while the form runs is logged, shown to the user in
 * a message box and then thrown again.
 */
using System;
using System.IO;
using System.Windows.Forms;

using ThrottleLauncher;
using ThrottleLibrary;
using ThrottleLibrary.Util;
using System.Reflection;
using System.Diagnostics;



namespace ThrottleLauncher
{
    static class Program
    {
        [MTAThread]
        static void Main(String[] args)
        {
          

        
            // CodeBase is a URI, so it goes through Uri.LocalPath to become a plain folder path
            // before the log file name is appended.
            String directory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            ThrottleLibrary.Util.TextWriterTraceListener writer = new ThrottleLibrary.Util.TextWriterTraceListener(directory + "\\throttlelauncher.txt");
            Debug.Listeners.Add(writer);
            // Each line reaches the file at once, so the log survives a crash.
            Debug.AutoFlush = true;

          
             String setup;

         

            try
            { 

             

                 // The registry value is the folder that MainForm reads vars.xml and the named
                 // configuration XML from.
                 setup = RegHelper.readKey("HKEY_LOCAL_MACHINE\\Software\\ThrottleLauncher\\MainAppSetup").ToString();
            

                String configtoOpen = "config";
              
                if (args.Length > 0)
                {
                    configtoOpen = args[0]; // nombre de la config que queremos abrir
                }

                Application.Run(new MainForm(setup, configtoOpen));

            }
            catch (Exception ex)
            {
                Debug.WriteLine("" + ex, "Exception");
                MessageBox.Show("Error while loading ThrottleLauncher. Please ensure you have installed themes and that they're properly assigned to the main app. Please visit http://www.theme-portal.example to get the themes.");
   
                // Throwing again ends Main with the error after the user has seen the message.
                throw ex;
              


            }
        }
    }
}
