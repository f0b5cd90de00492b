// Stand-in for the exchange-rate API, which cannot be reached from these machines. It answers
// GET /latest?from=X&to=A,B,... on http://127.0.0.1:<port>/ with the table's date and, for each
// target, its units per 1 X: cross rates computed from the sample euro reference rates in rates.txt.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace FxServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var rows = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rates.txt"))
                .Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split(' '))
                .ToList();
            var date = rows.First(p => p[0] == "date")[1];
            var table = rows.Where(p => p[0] != "date").ToDictionary(p => p[0], p => double.Parse(p[1], CultureInfo.InvariantCulture));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.Error.WriteLine("listening on " + listener.Prefixes.First());
            while (true)
            {
                var context = listener.GetContext();
                var query = context.Request.QueryString;
                var from = query["from"] ?? "";
                var to = (query["to"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var known = context.Request.Url.AbsolutePath == "/latest" && to.Append(from).All(table.ContainsKey);
                var body = known
                    ? "{\"date\":\"" + date + "\",\"rates\":{" + string.Join(",", to.Select(c =>
                        "\"" + c + "\":" + (table[c] / table[from]).ToString("R", CultureInfo.InvariantCulture))) + "}}"
                    : "{\"message\":\"not found\"}";
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = known ? 200 : 404;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
