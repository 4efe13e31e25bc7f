using System;
using System.Linq;
using System.Text;

namespace GALDALOR.Sesam.Manager.Common
{
    public static class StringHelper
    {
        /// <summary>
        /// Walks str with IndexOf under the given comparison, copying the text between matches plus
        /// newValue for each match. Matches do not overlap. Example: AbcABC with abc, x and
        /// OrdinalIgnoreCase finds matches at 0 and then 3, which gives xx.
        /// </summary>
        public static string Replace(this string str, string oldValue, string newValue, StringComparison comparison)
        {
            var sb = new StringBuilder();

            // An empty oldValue would be found again at the same index after advancing by zero, so
            // the loop would never end.
            if (oldValue == string.Empty) return str;

            var previousIndex = 0;
            var index = str.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                sb.Append(str.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                index += oldValue.Length;

                previousIndex = index;
                index = str.IndexOf(oldValue, index, comparison);
            }
            sb.Append(str.Substring(previousIndex));

            return sb.ToString();
        }

        public static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;

            var sb = new StringBuilder(value.Length + 4);
            foreach (var ch in value)
            {
                switch (ch)
                {
                    case '\u0008':
                        sb.Append("\\b");
                        break;
                    case '\u0009':
                        sb.Append("\\t");
                        break;
                    case '\u000a':
                        sb.Append("\\n");
                        break;
                    case '\u000c':
                        sb.Append("\\f");
                        break;
                    case '\u000d':
                        sb.Append("\\r");
                        break;
                    case '\u0022':
                    case '\u003e':
                    case '\u005c':
                        sb.Append('\\');
                        sb.Append(ch);
                        break;
                    default:
                        if (ch < ' ')
                        {
                            var s = "000" + ((int)ch).ToString("X");
                            sb.Append("\\u" + s.Substring(s.Length - 4));
                        }
                        else
                        {
                            sb.Append(ch);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A backslash before an unknown letter is kept, and that letter is read as plain text on
        /// the next pass.
        /// </summary>
        public static string Unescape(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;

            var sb = new StringBuilder(value.Length);
            for (var i = 0; i < value.Length; i++)
            {
                var current = value[i];
                if (current == '\\')
                {
                    // A lone trailing backslash is rejected.
                    if (i + 1 == value.Length)
                    {
                        throw new InvalidOperationException("Invalid escape character");
                    }

                    var next = value[i + 1];
                    switch (next)
                    {
                        case '\"':
                        case '\'':
                        case '\u003e':
                        case '\\':
                            sb.Append(next);
                            i++;
                            break;
                        case 'b':
                            sb.Append('\u0008');
                            i++;
                            break;
                        case 't':
                            sb.Append('\u0009');
                            i++;
                            break;
                        case 'n':
                            sb.Append('\u000a');
                            i++;
                            break;
                        case 'f':
                            sb.Append('\u000c');
                            i++;
                            break;
                        case 'r':
                            sb.Append('\u000d');
                            i++;
                            break;
                        case 'x':
                            // Exactly two hex digits follow \x; i += 3 plus the loop increment
                            // skips all four characters. Too few remaining characters make
                            // Substring throw, and non-hex digits make byte.Parse throw.
                            var c = value.Substring(i + 2, 2);
                            var k = byte.Parse(c, System.Globalization.NumberStyles.HexNumber);
                            sb.Append((char)k);
                            i += 3;
                            break;
                        case 'u':
                            var p = value.Substring(i + 2, 4);
                            var unicode = uint.Parse(p, System.Globalization.NumberStyles.HexNumber);
                            sb.Append((char)unicode);
                            i += 5;
                            break;
                        default:
                            sb.Append(current);
                            break;
                    }
                }
                else
                {
                    sb.Append(current);
                }
            }
            return sb.ToString();
        }
    }
}
