/*
 * Sorts a keystroke string into none, text, named or mixed by its angle-bracketed key tokens, and
 * replaces keystroke string values and the DominantKeys object in JSON text with a quoted redacted
 * marker.
 */
using System.Text.RegularExpressions;

namespace CydaRel.Tracker.Core.Common
{
    internal static class KeystrokeLogText
    {
        private static readonly Regex NamedKey = new Regex("<[A-Za-z0-9]+>", RegexOptions.CultureInvariant);
        /// <summary>
        /// Matches a quoted string value, escaped characters included, after either key name; group
        /// 1 keeps the key and colon for the replacement.
        /// </summary>
        private static readonly Regex KeystrokeJsonValue = new Regex(
            "(\"(?:KeyStrokesList|KeystrokesRawData)\"\\s*:\\s*)\"(?:[^\"\\\\]|\\\\.)*\"",
            RegexOptions.CultureInvariant);
        private static readonly Regex DominantKeysJsonValue = new Regex(
            "(\"DominantKeys\"\\s*:\\s*)\\{(?:[^{}\"]|\"(?:[^\"\\\\]|\\\\.)*\")*\\}",
            RegexOptions.CultureInvariant);

        public static string Category(string keystroke)
        {
            if (string.IsNullOrEmpty(keystroke)) return "none";
            var without = NamedKey.Replace(keystroke, string.Empty);
            // Example: "ab<Enter>" shrinks to "ab", so it has a named key, and text remains,
            // giving "mixed".
            var hasNamed = without.Length != keystroke.Length;
            var hasText = without.Length > 0;
            if (!hasNamed) return "text";
            if (!hasText) return "named";
            return "mixed";
        }

        public static string RedactKeystrokeContent(string json)
        {
            if (string.IsNullOrEmpty(json)) return json;
            // This ordinal scan skips both regex passes when none of the three keys appears.
            if (json.IndexOf("\"KeyStrokesList\"", System.StringComparison.Ordinal) < 0 &&
                json.IndexOf("\"KeystrokesRawData\"", System.StringComparison.Ordinal) < 0 &&
                json.IndexOf("\"DominantKeys\"", System.StringComparison.Ordinal) < 0)
            {
                return json;
            }
            var redacted = KeystrokeJsonValue.Replace(json, "$1\"<redacted>\"");
            return DominantKeysJsonValue.Replace(redacted, "$1\"<redacted>\"");
        }
    }
}
