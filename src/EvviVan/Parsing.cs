/*
 * ParseJson strips one outer pair of square brackets, splits with SplitTopLevel and unquotes each
 * item. TryParseVector and TryParseColor take their numbers from TryParseFloats. The vector and
 * color come in by ref: on failure they are left as they were, and components the text does not
 * give keep their earlier values.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using EvviVan.Parsing;

namespace EvviVan
{
    /// <summary>
    /// String extensions that read the text parameters of overrides and messages. Lists are split
    /// on commas that are not inside brackets or quotes, so "target, (1, 2, 3), World" gives three
    /// items.
    /// </summary>
    public static class ParsingExtensions
    {
        // "a, b" or ["a", "b"] into its trimmed items, quotes removed. Null for null text.
        public static string[] ParseJson(this string text)
        {
            if (text == null)
            {
                return null;
            }
            string inner = text.Trim();
            if (inner.Length >= 2 && inner[0] == '[' && inner[inner.Length - 1] == ']')
            {
                inner = inner.Substring(1, inner.Length - 2);
            }
            List<string> items = TextParser.SplitTopLevel(inner);
            // SplitTopLevel always returns at least one item, so blank text or "[]" arrives as one
            // empty item and becomes an empty array; "a," still gives two items.
            if (items.Count == 1 && items[0].Length == 0)
            {
                return new string[0];
            }
            for (int i = 0; i < items.Count; i++)
            {
                // Only one matching pair of outer quotes is removed, so 'x' becomes x while inner
                // quotes stay.
                items[i] = TextParser.Unquote(items[i]);
            }
            return items.ToArray();
        }

        // "1, 2, 3", "(1,2,3)" or "1 2 3": sets the components given (1 to 4), the rest are kept.
        public static bool TryParseVector(this string text, ref Vector4 vector)
        {
            float[] values;
            // A successful parse holds at least one value, so values[0] exists; five or more
            // values fail before the vector changes.
            if (!TextParser.TryParseFloats(text, out values) || values.Length > 4)
            {
                return false;
            }
            vector.x = values[0];
            if (values.Length > 1)
            {
                vector.y = values[1];
            }
            if (values.Length > 2)
            {
                vector.z = values[2];
            }
            if (values.Length > 3)
            {
                vector.w = values[3];
            }
            return true;
        }

        // "#RRGGBB", "#RRGGBBAA" or "r, g, b[, a]" (0..1, or 0..255 when any part is above 1).
        public static bool TryParseColor(this string text, ref Color color)
        {
            if (text == null)
            {
                return false;
            }
            string value = TextParser.Unquote(text.Trim());
            if (value.StartsWith("#"))
            {
                string hex = value.Substring(1);
                uint rgba;
                if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba))
                {
                    return false;
                }
                if (hex.Length == 6)
                {
                    // Six digits get an opaque alpha byte, FF8000 becoming FF8000FF, and the
                    // shifts below read red to alpha from the high byte down: #FF8000 gives r 1, g
                    // about 0.502, b 0, a 1.
                    rgba = (rgba << 8) | 0xFF;
                }
                color = new Color(((rgba >> 24) & 0xFF) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f);
                return true;
            }

            float[] values;
            if (!TextParser.TryParseFloats(value, out values) || values.Length < 3 || values.Length > 4)
            {
                return false;
            }
            // One component above 1 switches every component, alpha included, to the 0..255 range:
            // "255, 128, 0" gives (1, about 0.502, 0), while "1, 1, 1" stays white.
            float scale = 1f;
            foreach (float v in values)
            {
                if (v > 1f)
                {
                    scale = 1f / 255f;
                }
            }
            color.r = values[0] * scale;
            color.g = values[1] * scale;
            color.b = values[2] * scale;
            // With three values the alpha keeps whatever the passed-in color had.
            if (values.Length == 4)
            {
                color.a = values[3] * scale;
            }
            return true;
        }
    }
}

namespace EvviVan.Parsing
{
    // The text helpers behind ParsingExtensions.
    public static class TextParser
    {
        public static bool TryParseFloats(string text, out float[] values)
        {
            values = null;
            if (text == null)
            {
                return false;
            }
            string inner = Unquote(text.Trim());
            // The opener and closer need not match, so "(1, 2]" is stripped too.
            if (inner.Length >= 2 && "([{".IndexOf(inner[0]) >= 0 && ")]}".IndexOf(inner[inner.Length - 1]) >= 0)
            {
                inner = inner.Substring(1, inner.Length - 2);
            }
            // A comma anywhere means commas alone split and empty parts stay, so "1,,2" fails;
            // without one, spaces and tabs split and empties drop, so "1  2" gives two values.
            string[] parts = inner.Contains(",")
                ? inner.Split(',')
                : inner.Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return false;
            }
            values = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                // Invariant culture makes '.' the decimal separator on any device locale;
                // NumberStyles.Float accepts a sign and an exponent but no thousands separators.
                if (!float.TryParse(Unquote(parts[i].Trim()), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    values = null;
                    return false;
                }
            }
            return true;
        }

        public static List<string> SplitTopLevel(string text)
        {
            List<string> items = new List<string>();
            StringBuilder current = new StringBuilder();
            // depth counts open brackets of any kind without checking that closers match; quote
            // holds the open quote character, or '\0' outside quotes.
            int depth = 0;
            char quote = '\0';
            foreach (char c in text)
            {
                // Inside quotes every character is copied as is, commas and brackets included,
                // until the same quote character returns.
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                }
                else if (c == '(' || c == '[' || c == '{')
                {
                    depth++;
                }
                else if ((c == ')' || c == ']' || c == '}') && depth > 0)
                {
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    items.Add(current.ToString().Trim());
                    current.Length = 0;
                    continue;
                }
                current.Append(c);
            }
            // The last item is always added, so the list holds one more item than there are
            // top-level commas.
            items.Add(current.ToString().Trim());
            return items;
        }

        public static string Unquote(string text)
        {
            // Reads text.Length, so text must not be null; callers here check for null first. A
            // mismatched pair such as "a' comes back unchanged.
            if (text.Length >= 2 && (text[0] == '"' || text[0] == '\'') && text[text.Length - 1] == text[0])
            {
                return text.Substring(1, text.Length - 2);
            }
            return text;
        }
    }
}
