/*
 * Runs the app against the FxServer exchange-rate server and checks the reply to an "fx-refresh"
 * web message. The first test starts the server on a free loopback port, passes that address to
 * the app through SYDABEX_FX_BASE, and compares the "fx-result" reply with rates.txt. The second
 * test points the app at a port where nothing listens and expects a failed result.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

public class FxTests
{
    /// <summary>
    /// Binding port 0 makes the system pick an unused loopback port; the listener is stopped before
    /// returning, so the port is free for the server, or left empty on purpose.
    /// </summary>
    private static string FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port.ToString();
    }

    [Fact]
    public void Fx_refresh_posts_the_rates_as_CNY_per_unit()
    {
        var port = FreePort();
        using var server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(App.Built, "FxServer.exe") + "\" " + port) { UseShellExecute = false, RedirectStandardError = true })!;
        try
        {
            // Waits for the server's "listening" line on standard error, so the app's request
            // cannot arrive before the listener has started.
            Assert.StartsWith("listening", server.StandardError.ReadLine());
            using var app = new App(App.Built, ("SYDABEX_FX_BASE", "http://127.0.0.1:" + port));
            // Skips the app's navigate line, so the next line read is the reply to the message.
            app.NextLine();
            var reply = app.Reply("{\"type\":\"fx-refresh\"}");

            // Each remaining line splits into a code and a value, including the "date" row.
            var table = File.ReadAllLines(Path.Combine(App.Built, "rates.txt")).Where(l => !l.StartsWith("#")).Select(l => l.Split(' ')).ToDictionary(p => p[0], p => p[1]);
            Assert.Equal("fx-result", reply.GetProperty("type").GetString());
            Assert.True(reply.GetProperty("ok").GetBoolean());
            Assert.Equal(table["date"], reply.GetProperty("date").GetString());
            var rates = reply.GetProperty("rates");
            // CNY is the base, so its rate is exactly "1"; rates arrive as strings.
            Assert.Equal("1", rates.GetProperty("CNY").GetString());
            foreach (var currency in new[] { "USD", "EUR", "GBP", "JPY" })
            {
                // Rates are CNY per unit, the inverse of units per CNY. With 1.1 USD and 7.7 CNY
                // per euro, units per CNY is 0.142857…, the reply should be about 7, and the
                // product is 1 to nine decimal places.
                var unitsPerCny = double.Parse(table[currency], CultureInfo.InvariantCulture) / double.Parse(table["CNY"], CultureInfo.InvariantCulture);
                Assert.Equal(1.0, double.Parse(rates.GetProperty(currency).GetString()!, CultureInfo.InvariantCulture) * unitsPerCny, 9);
            }
        }
        finally
        {
            // The server loops forever, so it is killed even when an assertion fails.
            server.Kill();
        }
    }

    [Fact]
    public void Unreachable_rates_give_a_failed_fx_result()
    {
        using var app = new App(App.Built, ("SYDABEX_FX_BASE", "http://127.0.0.1:" + FreePort()));
        app.NextLine();
        var reply = app.Reply("{\"type\":\"fx-refresh\"}");
        Assert.Equal("fx-result", reply.GetProperty("type").GetString());
        Assert.False(reply.GetProperty("ok").GetBoolean());
        Assert.NotEmpty(reply.GetProperty("error").GetString()!);
    }
}
