namespace SydaBex.WebViewHost
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms and the WebView2 control require a single-threaded apartment.
        /// </summary>
        [global::System.STAThread]
        static void Main()
        {
            ApplicationConfiguration.Initialize();
            global::System.Windows.Forms.Application.Run(new global::SydaBex.WebViewHost.MainForm());
        }
    }
}
