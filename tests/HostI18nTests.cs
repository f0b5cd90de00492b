/*
 * Calls HostI18n's static helpers directly, with no app process: matching a locale tag to a page
 * code, adding it to the page URL, and choosing the start-up fault texts.
 */
using SydaBex.WebViewHost;
using Xunit;

public class HostI18nTests
{
    /// <summary>
    /// The cases ignore case and accept "_" for "-". Chinese maps to zh-Hans or zh-Hant by script
    /// or region, and bare "zh" maps to zh-Hans. Other languages lose their region, and
    /// unsupported, blank or null tags give "en".
    /// </summary>
    [Theory]
    [InlineData("EN", "en")]
    [InlineData("zh_hant", "zh-Hant")]
    [InlineData("ZH-HANS", "zh-Hans")]
    [InlineData("zh-SG", "zh-Hans")]
    [InlineData("zh-HK", "zh-Hant")]
    [InlineData("zh_TW", "zh-Hant")]
    [InlineData("zh-Hans-CN", "zh-Hans")]
    [InlineData("zh", "zh-Hans")]
    [InlineData("zh-Latn", "en")]
    [InlineData("pt-BR", "pt")]
    [InlineData("fr-CA", "fr")]
    [InlineData("it-IT", "en")]
    [InlineData(" ", "en")]
    [InlineData(null, "en")]
    public void MatchUiLocale_maps_tags_to_page_codes(string? tag, string expected)
        => Assert.Equal(expected, HostI18n.MatchUiLocale(tag!));

    /// <summary>
    /// The parameter is joined with "?" when the URL has no query, and with "&amp;" when it already
    /// has one.
    /// </summary>
    [Theory]
    [InlineData("https://calcsuite.local/index.html", "https://calcsuite.local/index.html?ui_locale=zh-Hans")]
    [InlineData("https://calcsuite.local/index.html?a=1", "https://calcsuite.local/index.html?a=1&ui_locale=zh-Hans")]
    public void WithUiLocaleQuery_appends_the_locale(string url, string expected)
        => Assert.Equal(expected, HostI18n.WithUiLocaleQuery(url, "zh-Hans"));

    /// <summary>
    /// German has its own texts, while Italian falls back to the English pair.
    /// </summary>
    [Theory]
    [InlineData("de", "www/index.html fehlt", "SydaBex konnte nicht starten")]
    [InlineData("it", "Missing www/index.html", "SydaBex failed to start")]
    public void FaultStrings_are_localized_with_english_fallback(string locale, string probe, string title)
        => Assert.Equal((probe, title), HostI18n.FaultStrings(locale));
}
