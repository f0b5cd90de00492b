namespace SydaBex.WebViewHost
{
    /// <summary>
    /// What net48 has of the Windows Forms start-up settings that newer .NET generates.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            global::System.Windows.Forms.Application.EnableVisualStyles();
            global::System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
