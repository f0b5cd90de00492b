/*
 * Maps an OS culture name or BCP-47-style tag onto one of the twelve language codes the web UI
 * supports, then supplies localized startup-failure strings and appends the chosen code to a URL
 * as a ui_locale query parameter. MatchUiLocale is the entry point, and CurrentUiLocale feeds it
 * the current UI culture name. Its result is the key that FaultStrings and WithUiLocaleQuery
 * expect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SydaBex.WebViewHost
{
    /// <summary>
    /// Windows 宿主壳的 UI 语言匹配。
    /// </summary>
    internal static class HostI18n
    {
        /// <summary>
        /// Lookup ignores case, so "EN" or "ZH-HANT" match here and then get canonical casing from
        /// NormalizeCasing.
        /// </summary>
        private static readonly HashSet<string> Supported = new(StringComparer.OrdinalIgnoreCase)
        {
            "zh-Hans", "zh-Hant", "en", "es", "ar", "hi", "ru", "fr", "pt", "de", "ja", "id",
        };

        /// <summary>将 Windows 的 Culture 标签或 BCP-47 样式标签归一为 JS 侧支持的语言码。</summary>
        public static string MatchUiLocale(string tag)
        {
            // Underscores become hyphens, so Windows-style "zh_TW" and "zh-TW" take the same path;
            // null or blank input falls back to English.
            var raw = (tag ?? string.Empty).Trim().Replace('_', '-');
            if (raw.Length == 0)
                return "en";

            var lower = raw.ToLowerInvariant();
            if (Supported.Contains(raw))
                return NormalizeCasing(raw);

            // Chinese gets script-aware mapping before the base-code fallback, which would reduce
            // "zh-TW" to "zh" and lose the traditional script: "zh-Hans-CN" gives zh-Hans, "zh-HK"
            // gives zh-Hant, and bare "zh" gives zh-Hans.
            if (lower is "zh-cn" or "zh-sg" || lower.StartsWith("zh-hans", StringComparison.Ordinal))
                return "zh-Hans";
            if (lower is "zh-tw" or "zh-hk" or "zh-mo" || lower.StartsWith("zh-hant", StringComparison.Ordinal))
                return "zh-Hant";
            if (lower == "zh")
                return "zh-Hans";

            // Any other tag falls back to its primary subtag: "pt-BR" gives pt, "de-AT" gives de,
            // and "sv-SE" gives sv, which is not supported and so yields en.
            var baseCode = lower.Split('-')[0];
            if (baseCode == "pt")
                return "pt";
            if (Supported.Contains(baseCode))
                return baseCode;
            return "en";
        }

        /// <summary>
        /// Called only after Supported matched, so every input is a supported code in some casing,
        /// and this returns that code in its canonical casing.
        /// </summary>
        private static string NormalizeCasing(string raw)
        {
            if (raw.Equals("zh-Hans", StringComparison.OrdinalIgnoreCase))
                return "zh-Hans";
            if (raw.Equals("zh-Hant", StringComparison.OrdinalIgnoreCase))
                return "zh-Hant";
            return raw.ToLowerInvariant() switch
            {
                "en" => "en",
                "es" => "es",
                "ar" => "ar",
                "hi" => "hi",
                "ru" => "ru",
                "fr" => "fr",
                "pt" => "pt",
                "de" => "de",
                "ja" => "ja",
                "id" => "id",
                _ => "en",
            };
        }

        public static string CurrentUiLocale()
            => MatchUiLocale(CultureInfo.CurrentUICulture.Name);

        /// <summary>未捆绑 WebUI 时的错误提示（说明前缀 + 标题，便于拼接路径）。</summary>
        public static (string WebProbeMessage, string FatalDialogTitle) FaultStrings(string uiLocale)
            => uiLocale switch
            {
                "zh-Hans" => ("缺少 www/index.html", "SydaBex 启动失败"),
                "zh-Hant" => ("缺少 www/index.html", "SydaBex 啟動失敗"),
                "es" => ("Falta www/index.html", "SydaBex no pudo iniciarse"),
                "ar" => ("www/index.html مفقود", "فشل تشغيل SydaBex"),
                "hi" => ("www/index.html अनुपलब्ध", "SydaBex प्रारंभ नहीं हो सका"),
                "ru" => ("Отсутствует www/index.html", "Не удалось запустить SydaBex"),
                "fr" => ("www/index.html manquant", "Échec du démarrage de SydaBex"),
                "pt" => ("Falta www/index.html", "Falha ao iniciar o SydaBex"),
                "de" => ("www/index.html fehlt", "SydaBex konnte nicht starten"),
                "ja" => ("www/index.html がありません", "SydaBex の起動に失敗しました"),
                "id" => ("www/index.html hilang", "SydaBex gagal dimulai"),
                _ => ("Missing www/index.html", "SydaBex failed to start"),
            };

        /// <summary>
        /// 在虚拟主机 URL 上附加 UI 语言查询参数。
        /// </summary>
        public static string WithUiLocaleQuery(string url, string uiLocale)
        {
            var sep = url.IndexOf('?') >= 0 ? "&" : "?";
            return url + sep + "ui_locale=" + Uri.EscapeDataString(uiLocale);
        }
    }
}
