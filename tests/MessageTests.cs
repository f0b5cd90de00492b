/*
 * Every test shares one RunningApp process through IClassFixture. Each Reply reads one line, so
 * each message must produce exactly one printed line, or later tests would read the wrong reply.
 */
using Xunit;

public class MessageTests : IClassFixture<RunningApp>
{
    private readonly App app;

    public MessageTests(RunningApp app) => this.app = app;

    /// <summary>
    /// Each case breaks the allowlist one way: plain http, another host, a subdomain, user info, a
    /// non-default port, or an empty URL. The refusal echoes the URL unchanged with route "host".
    /// </summary>
    [Theory]
    [InlineData("http://vendor.example/docs")]
    [InlineData("https://other.example/docs")]
    [InlineData("https://sub.vendor.example/docs")]
    [InlineData("https://user:pw@vendor.example/docs")]
    [InlineData("https://vendor.example:8443/docs")]
    [InlineData("")]
    public void Host_refuses_links_off_the_allowlist(string url)
    {
        var reply = app.Reply("{\"type\":\"open-url\",\"url\":\"" + url + "\"}");
        Assert.Equal("open-external-result", reply.GetProperty("type").GetString());
        Assert.False(reply.GetProperty("ok").GetBoolean());
        Assert.Equal("host", reply.GetProperty("route").GetString());
        Assert.Equal(url, reply.GetProperty("url").GetString());
    }

    /// <summary>
    /// The upper-case host and the explicit default port 443 must come back as a lower-case host
    /// with no port. The route must not be "host".
    /// </summary>
    [Fact]
    public void Allowed_link_passes_the_host_normalized()
    {
        var reply = app.Reply("{\"type\":\"open-external\",\"url\":\"https://VENDOR.example:443/docs\"}");
        Assert.Equal("open-external-result", reply.GetProperty("type").GetString());
        Assert.Equal("https://vendor.example/docs", reply.GetProperty("url").GetString());
        Assert.False(reply.TryGetProperty("route", out var route) && route.GetString() == "host");
    }

    [Fact]
    public void Not_json_gets_a_failed_fx_result_and_untyped_or_unknown_messages_get_no_reply()
    {
        // Text that fails to parse as JSON is answered as a failed "fx-result" with an error.
        var reply = app.Reply("not json");
        Assert.Equal("fx-result", reply.GetProperty("type").GetString());
        Assert.False(reply.GetProperty("ok").GetBoolean());
        Assert.NotEmpty(reply.GetProperty("error").GetString()!);

        // Three lines go in one write: one with no type, one with an unknown type, then an
        // open-url. Only one line is read, so it is the third's reply only if the first two
        // printed nothing.
        var next = app.Reply("{\"url\":\"https://vendor.example/\"}\n{\"type\":\"unknown\"}\n{\"type\":\"open-url\",\"url\":\"http://last/\"}");
        Assert.Equal("http://last/", next.GetProperty("url").GetString());
    }
}
