// Stand-in for the Microsoft.Web.WebView2 package (the Edge renderer), which cannot run under Mono.
// It renders nothing and runs no script: the page's side of the message channel is this process's
// standard input (one web message a line) and standard output (navigations and posted messages),
// and the control shows a read-only log of both. Only the members that MainForm calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2HostResourceAccessKind
    {
        Deny,
        Allow,
        DenyCors,
    }

    public sealed class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder, string? userDataFolder)
            => Task.FromResult(new CoreWebView2Environment());
    }

    public sealed class CoreWebView2Settings
    {
        public bool IsWebMessageEnabled { get; set; }
    }

    public sealed class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebMessageReceivedEventArgs(string json) => WebMessageAsJson = json;

        public string WebMessageAsJson { get; }
    }

    public sealed class CoreWebView2
    {
        private readonly Dictionary<string, string> folders = new(StringComparer.OrdinalIgnoreCase);
        private readonly WinForms.WebView2 view;
        private Thread? reader;

        internal CoreWebView2(WinForms.WebView2 view) => this.view = view;

        public CoreWebView2Settings Settings { get; } = new();

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;

        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
            => folders[hostName] = folderPath;

        public void Navigate(string uri)
        {
            var u = new Uri(uri);
            var file = folders.TryGetValue(u.Host, out var folder)
                ? Path.Combine(folder, Uri.UnescapeDataString(u.AbsolutePath).TrimStart('/'))
                : "(no folder mapped)";
            Write("navigate " + uri + " " + file);
            if (reader != null)
                return;
            // Each line the page would post arrives on standard input and is raised on the UI thread.
            reader = new Thread(() =>
            {
                string? line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    var json = line;
                    view.BeginInvoke(new Action(() =>
                    {
                        if (!Settings.IsWebMessageEnabled)
                            return;
                        view.Log("in  " + json);
                        WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(json));
                    }));
                }
            }) { IsBackground = true };
            reader.Start();
        }

        public void PostWebMessageAsJson(string webMessageAsJson) => Write(webMessageAsJson, "out ");

        private void Write(string line, string logPrefix = "")
        {
            Console.Out.WriteLine(line);
            Console.Out.Flush();
            view.Log(logPrefix + line);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    /// <summary>A read-only log in place of the rendered page.</summary>
    public class WebView2 : TextBox
    {
        public WebView2()
        {
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Vertical;
        }

        public Core.CoreWebView2 CoreWebView2 { get; private set; } = null!;

        public Task EnsureCoreWebView2Async(Core.CoreWebView2Environment environment)
        {
            CoreWebView2 ??= new Core.CoreWebView2(this);
            return Task.CompletedTask;
        }

        internal void Log(string line) => AppendText(line + Environment.NewLine);
    }
}
