using System.Windows.Forms;

namespace SydaBex.WebViewHost
{
    /// <summary>
    /// What net48 has of the Windows Forms start-up settings that newer .NET generates.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
