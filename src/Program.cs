/*
 * Starts Windows Forms with default configuration and runs MainForm until it closes.
 */
using System;
using System.Windows.Forms;

namespace SydaBex.WebViewHost
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            ApplicationConfiguration.Initialize();
            Application.Run(new MainForm());
        }
    }
}
