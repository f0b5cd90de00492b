/*
 * Starts the app with a German LANG and checks start-up. A normal start navigates to the bundled
 * page with ui_locale=de and opens a window titled SydaBex. A missing page, or a failed start,
 * shows a dialog that must be dismissed before the app exits, and neither prints a navigate line.
 */
using System.IO;
using Xunit;

public class StartTests
{
    private static readonly (string, string) German = ("LANG", "de_DE.UTF-8");

    [Fact]
    public void Start_opens_the_window_and_navigates_to_the_bundled_page_in_the_UI_language()
    {
        using var app = new App(App.Built, German);
        Assert.Equal(
            "navigate https://calcsuite.local/index.html?ui_locale=de " + Path.Combine(App.Built, "www", "index.html"),
            app.NextLine());
        // --sync makes xdotool wait until a window with exactly this title exists.
        Assert.NotEmpty(App.Xdotool("search --sync --name ^SydaBex$"));
    }

    [Fact]
    public void Missing_page_shows_the_error_dialog_and_exits_without_navigating()
    {
        using var app = new App(App.Copy(withWww: false), German);
        Assert.True(app.DismissUntilExit("SydaBex"));
        Assert.Null(app.NextLine(seconds: 1));
    }

    [Fact]
    public void Start_failure_shows_the_localized_fatal_dialog_and_exits()
    {
        var folder = App.Copy(withWww: true);
        // An empty file takes the WebView2-Profile name in the app folder, which the test expects
        // to make start-up fail.
        File.WriteAllText(Path.Combine(folder, "WebView2-Profile"), "");
        using var app = new App(folder, German);
        Assert.True(app.DismissUntilExit("SydaBex konnte nicht starten"));
        // One second is the wait for any further output, and none is expected.
        Assert.Null(app.NextLine(seconds: 1));
    }
}
