using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xunit;

// The app windows of one test must not meet another's under the same display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The built app started under Mono, its web-message channel on standard input and output.</summary>
public class App : IDisposable
{
    /// <summary>The test's output folder, where the build copies the app with its www/.</summary>
    public static readonly string Built = AppDomain.CurrentDomain.BaseDirectory;

    private readonly BlockingCollection<string> lines = new();
    private readonly Process process;

    public App(string folder, params (string Name, string Value)[] env)
    {
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "SydaBex.WebViewHost.exe") + "\"")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        info.EnvironmentVariables.Remove("LC_ALL");
        foreach (var (name, value) in env)
            info.EnvironmentVariables[name] = value;
        process = Process.Start(info)!;
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Add(e.Data); };
        process.BeginOutputReadLine();
    }

    /// <summary>A copy of the built app in a new folder, with or without its www/.</summary>
    public static string Copy(bool withWww)
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sydabex-" + Guid.NewGuid())).FullName;
        foreach (var f in Directory.GetFiles(Built).Where(f => f.EndsWith(".exe") || f.EndsWith(".dll") || f.EndsWith(".config")))
            File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
        if (withWww)
            File.Copy(Path.Combine(Built, "www", "index.html"), Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "www")).FullName, "index.html"));
        return dir;
    }

    public string? NextLine(int seconds = 30) => lines.TryTake(out var line, seconds * 1000) ? line : null;

    /// <summary>Sends one web message and parses the next line the app prints.</summary>
    public JsonElement Reply(string message)
    {
        process.StandardInput.WriteLine(message);
        process.StandardInput.Flush();
        var line = NextLine();
        Assert.NotNull(line);
        return JsonDocument.Parse(line!).RootElement;
    }

    /// <summary>Presses Return in each window of that title until the app exits; false if none was found.</summary>
    public bool DismissUntilExit(string title)
    {
        var found = false;
        for (var i = 0; i < 60 && !process.HasExited; i++)
        {
            foreach (var id in Xdotool("search --name \"^" + title + "$\"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                found = true;
                Xdotool("key --window " + id + " Return");
            }
            process.WaitForExit(500);
        }
        return found && process.HasExited;
    }

    /// <summary>Runs xdotool on the test's display and returns what it prints.</summary>
    public static string Xdotool(string args)
    {
        using var run = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true })!;
        return run.StandardOutput.ReadToEnd();
    }

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill();
        process.Dispose();
    }
}

/// <summary>The app started in the built folder, past its navigate line: one a test class.</summary>
public sealed class RunningApp : App
{
    public RunningApp() : base(Built) => NextLine();
}
