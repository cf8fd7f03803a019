using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace CallaRio.Localization
{
    /// <summary>
    /// API tłumaczeń z resources z fallbackiem do tekstu domyślnego.
    /// Brak plików resource nie uniemożliwia uruchomienia — wtedy używany jest <c>fallback</c> (lub klucz).
    /// </summary>
    internal static class Localization
    {
        /// <summary>
        /// Zwraca tłumaczenie dla klucza (jeśli zdefiniowane w Resources), w przeciwnym razie <paramref name="fallback"/>.
        /// </summary>
        public static string Get(string key, string fallback)
        {
            // Blank keys skip the lookup and return fallback as is, even when it is null.
            if (string.IsNullOrWhiteSpace(key))
            {
                return fallback;
            }

            var value = LocalizationProvider.T(key);
            // The provider returns the key itself on a miss, so equality with the key signals a
            // miss. A blank fallback lets the key through, and a translation identical to its key
            // also counts as a miss.
            if (string.Equals(value, key, StringComparison.Ordinal) && !string.IsNullOrWhiteSpace(fallback))
            {
                return fallback;
            }
            return value;
        }

        /// <summary>
        /// Zwraca <paramref name="localizationText"/>, jeśli nie jest pusty, w przeciwnym razie domyślny tekst.
        /// Zastępuje kolejne pary (placeholder, wartość) z <paramref name="replacements"/>.
        /// </summary>
        public static string GetLangI(string localizationText, string defaultText, string[] replacements = null)
        {
            var textToUse = !string.IsNullOrWhiteSpace(localizationText)
                ? localizationText
                : defaultText ?? string.Empty;

            var result = textToUse ?? string.Empty;
            if (string.IsNullOrEmpty(result))
            {
                return result;
            }

            if (replacements != null)
            {
                // Pairs are read two at a time, and a trailing unpaired item is ignored.
                for (var i = 0; i + 1 < replacements.Length; i += 2)
                {
                    var placeholder = replacements[i];
                    var value = replacements[i + 1] ?? string.Empty;

                    // string.Replace throws on an empty old value, so empty placeholders are
                    // skipped.
                    if (string.IsNullOrEmpty(placeholder))
                    {
                        continue;
                    }

                    // Replacements run in sequence, so a later placeholder can also match text
                    // inserted by an earlier value.
                    result = result.Replace(placeholder, value, StringComparison.Ordinal);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Dostarcza do <see cref="Localization"/> tłumaczenie dla LANGID znormalizowanego przez
    /// <see cref="CallaRio.Infrastructure.DbHelper.ModuleFunction.NormalizeLanguageIdExternal"/>. Tłumaczenia
    /// trzymane są w plikach `.resx` w `Localization/Resources/`.
    /// </summary>
    internal static class LocalizationProvider
    {
        private static readonly ResourceManager ResourceManager = new(
            "CallaRio.Localization.Resources",
            typeof(LocalizationProvider).Assembly);

        /// <summary>
        /// Chinese serves ids 0 and 2 and any id not in the table.
        /// </summary>
        private static readonly CultureInfo DefaultCulture = CultureInfo.GetCultureInfo("zh-CN");

        private static readonly Dictionary<int, CultureInfo> CultureByLanguageId = new()
        {
            [0] = DefaultCulture,
            [2] = DefaultCulture,
            [1] = CultureInfo.GetCultureInfo("en-US"),
            [8] = CultureInfo.GetCultureInfo("ru-RU"),
            [7] = CultureInfo.GetCultureInfo("pl-PL"),
        };

        /// <summary>
        /// Zwraca tłumaczenie dla aktualnego LANGID z <see cref="CallaRio.Infrastructure.DbHelper.ModuleDeclare.LangugeID"/>.
        /// Gdy resources nie zawierają klucza, zwracany jest sam klucz.
        /// </summary>
        /// <param name="key">Klucz tłumaczenia bez profilu LANGID.</param>
        public static string T(string key)
        {
            return T(key, CallaRio.Infrastructure.DbHelper.ModuleFunction.NormalizeLanguageIdExternal(CallaRio.Infrastructure.DbHelper.ModuleDeclare.LangugeID));
        }

        /// <summary>
        /// Zwraca tłumaczenie dla jawnie wskazanego LANGID bez mutowania globalnej kultury wątku.
        /// </summary>
        internal static string T(string key, int languageId)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }

            // The id is normalized again so this overload also accepts raw ids.
            var culture = ResolveCulture(CallaRio.Infrastructure.DbHelper.ModuleFunction.NormalizeLanguageIdExternal(languageId));
            try
            {
                // ResourceManager falls back through parent cultures to the neutral resources
                // before returning null.
                var translated = ResourceManager.GetString(key, culture);
                if (!string.IsNullOrWhiteSpace(translated))
                {
                    return translated;
                }
            }
            catch (MissingManifestResourceException)
            {
                // Brak resources — zwracany jest sam klucz.
            }

            return key;
        }

        private static CultureInfo ResolveCulture(int languageId)
        {
            return CultureByLanguageId.TryGetValue(languageId, out var culture)
                ? culture
                : DefaultCulture;
        }

        internal static CultureInfo GetCultureForLanguage(int languageId)
        {
            return ResolveCulture(languageId);
        }

        /// <summary>
        /// Text equal, ignoring case, to this key's resource string in any mapped culture is
        /// treated as default text and replaced by the current language's text. Any other text is
        /// kept, trimmed. Blank input gives an empty string.
        /// </summary>
        internal static string ResolveDefaultResourceValue(string key, string value)
        {
            var normalized = value?.Trim() ?? string.Empty;
            if (normalized.Length == 0)
            {
                return normalized;
            }

            // Two ids share zh-CN, so cultures are deduplicated by name to query it once.
            foreach (var culture in CultureByLanguageId.Values.DistinctBy(item => item.Name))
            {
                var resourceValue = ResourceManager.GetString(key, culture);
                if (string.Equals(normalized, resourceValue, StringComparison.OrdinalIgnoreCase))
                {
                    return T(key);
                }
            }

            return normalized;
        }

        /// <summary>
        /// Formatuje tłumaczenie kluczem z placeholderami w stylu
        /// <see cref="string.Format(IFormatProvider, string, object[])"/> ({0}, {1}, …).
        /// </summary>
        /// <param name="key">Klucz tłumaczenia bez profilu LANGID.</param>
        /// <param name="args">Argumenty formatujące umieszczone w miejscach placeholderów {N}.</param>
        public static string Format(string key, params object[] args)
        {
            // The text follows LANGID, but numbers and dates follow the thread's CurrentCulture. A
            // missing key is used as the format string.
            return string.Format(CultureInfo.CurrentCulture, T(key), args);
        }
    }

    /// <summary>
    /// Unlike LocalizationProvider, this follows CurrentUICulture rather than LANGID, and it
    /// reports a miss as null rather than the key.
    /// </summary>
    internal static class ParameterLocalization
    {
        private static readonly ResourceManager ResourceManager = new(
            "CallaRio.Localization.Resources",
            typeof(LocalizationProvider).Assembly);

        public static string Lookup(string key, CultureInfo culture = null)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            try
            {
                var effectiveCulture = culture ?? CultureInfo.CurrentUICulture;
                var value = ResourceManager.GetString(key, effectiveCulture);
                // Values are trimmed, and blank ones count as missing.
                return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
            }
            catch
            {
                // Any lookup failure yields null.
                return null;
            }
        }
    }
}
