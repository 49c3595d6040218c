using System;
using System.Collections.Generic;
using System.Globalization;

namespace BCL
{
    /// <summary>
    /// Tokenizer behind XPRBreadline and XPRBreadarrline. A format holds items <c>{i}</c> (integer),
    /// <c>{g}</c> (real) and <c>{s}</c> (string) between literal text; white space in the format
    /// matches any white space in the line, other literal characters must match as they are.
    /// </summary>
    class Scanner
    {
        /// <summary>
        /// Scans <c>line</c> with <c>format</c> and returns the items read, boxed as int, double or
        /// string, up to the first item or literal that does not match or the end of the line.
        /// </summary>
        public object[] Scan(string line, string format)
        {
            List<object> items = new List<object>();
            int pos = 0;
            for (int f = 0; f < format.Length; f++)
            {
                char fc = format[f];
                if (char.IsWhiteSpace(fc))
                {
                    while (pos < line.Length && char.IsWhiteSpace(line[pos])) pos++;
                    continue;
                }
                if (fc != '{')
                {
                    if (pos >= line.Length || line[pos] != fc) break;
                    pos++;
                    continue;
                }
                int close = format.IndexOf('}', f);
                if (close < 0)
                    throw new ScanExeption("Unterminated item in format \"" + format + "\"");
                string kind = format.Substring(f + 1, close - f - 1);
                f = close;
                if (kind != "i" && kind != "g" && kind != "s")
                    throw new ScanExeption("Unknown item {" + kind + "} in format \"" + format + "\"");
                while (pos < line.Length && char.IsWhiteSpace(line[pos])) pos++;
                // A token ends at white space or at the literal character that follows the item.
                char stop = close + 1 < format.Length && !char.IsWhiteSpace(format[close + 1]) && format[close + 1] != '{' ? format[close + 1] : '\0';
                int start = pos;
                while (pos < line.Length && !char.IsWhiteSpace(line[pos]) && line[pos] != stop) pos++;
                string token = line.Substring(start, pos - start);
                if (token.Length == 0) break;
                if (kind == "s")
                    items.Add(token);
                else if (kind == "i" && int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out int iv))
                    items.Add(iv);
                else if (kind == "g" && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double gv))
                    items.Add(gv);
                else
                    break;
            }
            return items.ToArray();
        }
    }
}
