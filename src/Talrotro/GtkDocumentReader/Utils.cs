using System;
using System.Windows;
using System.Windows.Controls;

namespace Talrotro.GtkDocumentReader
{
    class Utils
    {
        /// <summary>
        /// Normalize the string
        ///  - convert &amp; &lt; and &gt; to entity name and translate some other chars
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string NormalizeString(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            // The & replacement must come first; otherwise the & in the "&lt;" and "&gt;" added
            // below would become "&amp;lt;".
            s = s.Replace("&", "&amp;");
            s = s.Replace("<", "&lt;");
            s = s.Replace(">", "&gt;");
            // Double backticks are replaced before single ones, so "``" becomes one double quote,
            // not two apostrophes.
            s = s.Replace("``", "\"");
            s = s.Replace("''", "\"");
            s = s.Replace("`", "'");
            return s;
        }

        /// <summary>
        /// Counts the literal backslash-u0010 sequences, the same ones PreprocessText turns into
        /// line breaks. A null string throws.
        /// </summary>
        public static int NbLines(string s)
        {
            int nb = 0;

            int pos = 0;
            while ((pos = s.IndexOf("\\u0010", pos)) != -1)
            {
                nb++;
                pos++;
            }

            return nb;
        }
    }
}
