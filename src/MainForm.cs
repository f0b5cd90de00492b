/*
 * Hosts the bundled web UI in a WebView2 control. On load it checks for www/index.html, creates a
 * WebView2 environment with a profile folder beside the executable, maps www to a virtual HTTPS
 * host and navigates there with the UI locale. The page talks back through web messages:
 * fx-refresh runs FetchFxAsync, while open-external and open-url go through TryOpenExternal, which
 * launches only https URLs on one fixed host. Each reply is posted back to the page as a JSON
 * message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace SydaBex.WebViewHost
{
    /// <summary>
    /// 独立直发安装包宿主：用 WebView2（Windows 自带 Edge 内核）加载随包 UTF-8 静态资源。
    /// 首次运行若提示缺 WebView2 运行库，请从微软安装 Evergreen WebView2 Runtime。
    /// </summary>
    internal sealed class MainForm : Form
    {
        private readonly WebView2 web = new()
        {
            Dock = DockStyle.Fill,
        };

        /// <summary>
        /// Shared by every fx-refresh request; a request taking over 20 seconds throws and is
        /// answered by the message handler's error reply.
        /// </summary>
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

        public MainForm()
        {
            Text = "SydaBex";
            Width = 1100;
            Height = 720;
            Controls.Add(web);
            Load += async (_, _) =>
            {
                var uiLocale = HostI18n.CurrentUiLocale();
                // Resolved before the try so the catch below can still show a localized title if
                // startup fails early.
                var (webProbeMsg, fatalTitle) = HostI18n.FaultStrings(uiLocale);
                try
                {
                    var www = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "www"));
                    if (!File.Exists(Path.Combine(www, "index.html")))
                    {
                        MessageBox.Show(
                            webProbeMsg + "\n" + www,
                            "SydaBex",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        // This form is the one passed to Application.Run, so closing it here ends
                        // the application.
                        Close();
                        return;
                    }

                    // If the folder cannot be created, the exception reaches the catch below and
                    // the app closes with the fatal dialog.
                    var userData = Path.Combine(AppContext.BaseDirectory, "WebView2-Profile");
                    Directory.CreateDirectory(userData);
                    
                    var env = await CoreWebView2Environment.CreateAsync(null, userData);
                    // CoreWebView2 is null until this completes, so every setting, handler and
                    // mapping below must come after it.
                    await web.EnsureCoreWebView2Async(env);

                    web.CoreWebView2.Settings.IsWebMessageEnabled = true;
                    // Messages with no type, or with a type other than the three handled, get no
                    // reply.
                    web.CoreWebView2.WebMessageReceived += async (_, e) =>
                    {
                        try
                        {
                            using var doc = JsonDocument.Parse(e.WebMessageAsJson);
                            if (!doc.RootElement.TryGetProperty("type", out var t))
                                return;
                            if (t.GetString() == "fx-refresh")
                            {
                                var json = await FetchFxAsync();
                                web.CoreWebView2.PostWebMessageAsJson(json);
                            }
                            else if (t.GetString() == "open-external" || t.GetString() == "open-url")
                            {
                                var u = doc.RootElement.TryGetProperty("url", out var ue) ? ue.GetString() : null;
                                var outJson = TryOpenExternal(u);
                                web.CoreWebView2.PostWebMessageAsJson(outJson);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from parsing or from either branch, such as an HTTP
                            // error or timeout, is answered as an fx-result with ok false,
                            // whichever type was requested.
                            var payload = JsonSerializer.Serialize(new
                            {
                                type = "fx-result",
                                ok = false,
                                error = ex.Message,
                            });
                            web.CoreWebView2.PostWebMessageAsJson(payload);
                        }
                    };

                    web.CoreWebView2.SetVirtualHostNameToFolderMapping(
                        "calcsuite.local",
                        www,
                        CoreWebView2HostResourceAccessKind.Allow);

                    var index = HostI18n.WithUiLocaleQuery("https://calcsuite.local/index.html", uiLocale);
                    web.CoreWebView2.Navigate(index);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        ex.Message,
                        fatalTitle,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    Close();
                }
            };
        }

        /// <summary>
        /// Accepts only an absolute https URL with no user info, on port 443, whose host equals
        /// vendor.example ignoring case, so subdomains and other ports are rejected. On success
        /// href holds the rebuilt absolute URI.
        /// </summary>
        private static bool IsAllowedWelvoriaUrl(string? raw, out string href)
        {
            href = null!;
            if (string.IsNullOrWhiteSpace(raw))
                return false;
            if (!Uri.TryCreate(raw, UriKind.Absolute, out var u))
                return false;
            if (!string.Equals(u.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                return false;
            if (!string.IsNullOrEmpty(u.UserInfo))
                return false;
            if (!u.IsDefaultPort && u.Port != 443)
                return false;
            if (!string.Equals(u.Host, "vendor.example", StringComparison.OrdinalIgnoreCase))
                return false;
            var b = new UriBuilder(u) { UserName = "", Password = "" };
            href = b.Uri.AbsoluteUri;
            return true;
        }

        /// <summary>
        /// A rejected URL is answered with route "host" and echoes the raw input; a URL that passed
        /// the check but failed to launch is answered with route "browser", the checked URL and the
        /// error.
        /// </summary>
        private static string TryOpenExternal(string? raw)
        {
            if (!IsAllowedWelvoriaUrl(raw, out var href))
            {
                return JsonSerializer.Serialize(new
                {
                    type = "open-external-result",
                    ok = false,
                    route = "host",
                    url = raw,
                });
            }

            try
            {
                // Shell execute hands the https URL to the system's default handler for that
                // scheme.
                Process.Start(new ProcessStartInfo { FileName = href, UseShellExecute = true });
                return JsonSerializer.Serialize(new
                {
                    type = "open-external-result",
                    ok = true,
                    url = href,
                });
            }
            catch (Exception ex)
            {
                return JsonSerializer.Serialize(new
                {
                    type = "open-external-result",
                    ok = false,
                    route = "browser",
                    url = href,
                    error = ex.Message,
                });
            }
        }

        private static async Task<string> FetchFxAsync()
        {
            // SYDABEX_FX_BASE, when set, replaces the service's base address.
            var url = (Environment.GetEnvironmentVariable("SYDABEX_FX_BASE") ?? "https://api.frankfurter.app") + "/latest?from=CNY&to=USD,EUR,GBP,JPY";
            using var res = await Http.GetAsync(url);
            res.EnsureSuccessStatusCode();
            using var stream = await res.Content.ReadAsStreamAsync();
            using var doc = await JsonDocument.ParseAsync(stream);
            var root = doc.RootElement;
            // A JSON null date falls back to today's UTC date, while a missing date or rates
            // property throws and reaches the handler's error reply.
            var date = root.GetProperty("date").GetString() ?? DateTime.UtcNow.ToString("yyyy-MM-dd");
            var rates = new Dictionary<string, string> { ["CNY"] = "1" };
            foreach (var p in root.GetProperty("rates").EnumerateObject())
            {
                // With from=CNY each rate is units of that currency per one yuan; a zero rate is
                // skipped, because inverting it would give infinity.
                var ecbCny = p.Value.GetDouble();
                if (ecbCny == 0)
                    continue;
                // Inverts to yuan per unit: a USD rate of 0.14 becomes about 7.142857, written
                // with G17 and the invariant culture so it round-trips and always uses a dot.
                var cnyPer = 1.0 / ecbCny;
                rates[p.Name] = cnyPer.ToString("G17", System.Globalization.CultureInfo.InvariantCulture);
            }

            // CNY is always present as "1", so the page gets the base currency even if every other
            // rate was skipped.
            return JsonSerializer.Serialize(new
            {
                type = "fx-result",
                ok = true,
                date,
                source = "frankfurter.app/ECB",
                rates,
                refId = "LOCAL-REF-FX-LIVE-1",
            });
        }
    }
}
