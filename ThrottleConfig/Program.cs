/*
 * Starts the configuration tool by running a ThrottleConfig form on a single-threaded apartment
 * thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace ThrottleConfig
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new ThrottleConfig());
        }
    }
}
