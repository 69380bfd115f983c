using System;
using Talrotro.GtkDocumentReader.Schema;
using System.Diagnostics;

namespace Talrotro.GtkDocumentReader
{
    /// <summary>
    /// A helpful class that provides formatting of metadata in WPF elements
    /// </summary>
    class NewsMetadataUtils
    {
        /// <summary>
        /// Returns "By" in correct format
        /// </summary>
        /// <param name="md">metadata</param>
        /// <returns></returns>
        public static string GetByAsString(NewsDocSchema.Metadata md)
        {
            // Returns an empty string when there are no authors, so no lone prefix is shown.
            string str = "";
            if (md.By == null || md.By.Length == 0)
                return str;
            // defaults for English language 
            string byStringStart = "By ";
            string separator = ", ";
            string lastSeparator = " and ";
            string byStringEnd = "";


            // Languages without a case, including ja and zh, fall back to the English wording.
            switch (md.Language)
            {
                case NewsDocSchema.DocumentLang.fr:
                    byStringStart = "Par ";
                    separator = ", ";
                    lastSeparator = " et ";
                    byStringEnd = "";
                    break;
                case NewsDocSchema.DocumentLang.de:
                    byStringStart = "Von ";
                    separator = ", ";
                    lastSeparator = " und ";
                    byStringEnd = "";
                    break;
                case NewsDocSchema.DocumentLang.es:
                    byStringStart = "Por ";
                    separator = ", ";
                    lastSeparator = " y ";
                    byStringEnd = "";
                    break;
                case NewsDocSchema.DocumentLang.pt:
                    byStringStart = "Por ";
                    separator = ", ";
                    lastSeparator = " e ";
                    byStringEnd = "";
                    break;
                case NewsDocSchema.DocumentLang.it:
                    byStringStart = "Di ";
                    separator = ", ";
                    lastSeparator = " e ";
                    byStringEnd = "";
                    break;
                case NewsDocSchema.DocumentLang.ru:
                    byStringStart = "";
                    separator = ", ";
                    // For Russian there is no prefix, and the last separator is a comma, not a
                    // conjunction.
                    lastSeparator = ", ";
                    byStringEnd = "";
                    break;
            }

            // Example in English: ["A","B","C"] gives "By A, B and C", and ["A"] gives "By A".
            str = byStringStart + md.By[0];

            for (int i = 1; i < md.By.Length - 1; i++)
            {
                str = str + separator + md.By[i];
            }
            if (md.By.Length > 1)
            {
                str = str + lastSeparator + md.By[md.By.Length - 1];
            }
            str = str + byStringEnd;
            return GenericTextParser.PreprocessText( str );
        }


        // A dictionary for timezones based on the Registry (.NET reads the local timezones from the registry)
        // In linux the .NET framework uses the TZ environment variable instead.
        private static string[] timeZoneNames = new string[]
            {"",
             "Dateline Standard Time",                  // Timezone = 1
	         "Samoa Standard Time",                     // Timezone = 2
	         "Hawaiian Standard Time",                  // Timezone = 3
	         "Alaskan Standard Time",                   // Timezone = 4
	         "Pacific Standard Time",                   // Timezone = 5
	         "Mountain Standard Time",                  // Timezone = 6
	         "US Mountain Standard Time",               // Timezone = 7
	         "Central Standard Time (Mexico)",          // Timezone = 8
	         "Central Standard Time",                   // Timezone = 9
	         "Canada Central Standard Time",            // Timezone = 10
	         "US Eastern Standard Time",                // Timezone = 11
	         "SA Pacific Standard Time",                // Timezone = 12
	         "Eastern Standard Time",                   // Timezone = 13
	         "Pacific SA Standard Time",                // Timezone = 14
	         "Venezuela Standard Time",                 // Timezone = 15
	         "Atlantic Standard Time",                  // Timezone = 16
	         "Newfoundland Standard Time",              // Timezone = 17
	         "Argentina Standard Time",                 // Timezone = 18
	         "E. South America Standard Time",          // Timezone = 19
	         "Mid-Atlantic Standard Time",              // Timezone = 20
	         "Azores Standard Time",                    // Timezone = 21
	         "GMT Standard Time",                       // Timezone = 22
	         "UTC",                                     // Timezone = 23
	         "W. Europe Standard Time",                 // Timezone = 24
	         "GTB Standard Time",                       // Timezone = 25
	         "E. Europe Standard Time",                 // Timezone = 26
	         "South Africa Standard Time",              // Timezone = 27
	         "Israel Standard Time",                    // Timezone = 28
	         "Egypt Standard Time",                     // Timezone = 29
	         "Arabic Standard Time",                    // Timezone = 30
	         "Russian Standard Time",                   // Timezone = 31
	         "Iran Standard Time",                      // Timezone = 32
	         "Arabian Standard Time",                   // Timezone = 33
	         "Afghanistan Standard Time",               // Timezone = 34
	         "Pakistan Standard Time",                  // Timezone = 35
	         "India Standard Time",                     // Timezone = 36
	         "Central Asia Standard Time",              // Timezone = 37
	         "SE Asia Standard Time",                   // Timezone = 38
	         "China Standard Time",                     // Timezone = 39
	         "China Standard Time",                     // Timezone = 40
	         "Tokyo Standard Time",                     // Timezone = 41
	         "Cen. Australia Standard Time",            // Timezone = 42
	         "AUS Central Standard Time",               // Timezone = 43
	         "AUS Eastern Standard Time",               // Timezone = 44
	         "E. Australia Standard Time",              // Timezone = 45
	         "Tasmania Standard Time",                  // Timezone = 46
	         "Central Pacific Standard Time",           // Timezone = 47
	         "Kamchatka Standard Time",                 // Timezone = 48
	         "New Zealand Standard Time",               // Timezone = 49
	         "Fiji Standard Time",                      // Timezone = 50
	         "N. Central Asia Standard Time"            // Timezone = 51
            };

        //
        // Returns Timestamp
        //
        // Currently abstracts rules for time zone modification when doc is not from the local time zone
        //
        /// <summary>
        /// Returns Timestamp
        /// Currently abstracts rules for time zone modification when doc is not from the local time zone
        /// </summary>
        /// <param name="md">metadata</param>
        /// <returns></returns>
        public static string GetTimestampAsString(NewsDocSchema.Metadata md)
        {
            // By default the timestamp is treated as UTC or unspecified and converted to the
            // machine's local zone.
            DateTime time = md.Timestamp.ToLocalTime();
            if (md.TimeZoneSpecified)
            {
                try
                {
                    // With an explicit zone, the stored time is forced to UTC before conversion.
                    time = DateTime.SpecifyKind(md.Timestamp, DateTimeKind.Utc);
                    // Index 0 is the empty string, so a zero or out-of-range TimeZone throws and
                    // falls back to local time.
                    time = TimeZoneInfo.ConvertTimeFromUtc(time, TimeZoneInfo.FindSystemTimeZoneById(timeZoneNames[md.TimeZone]));
                }
                catch (Exception)
                {
                    // We received an invalid timezone - default to local timezone
                    time = md.Timestamp.ToLocalTime();
                    Trace.WriteLine("Invalid TimeZone: " + md.TimeZone, "ERROR");
                }
            }
            // This uses a 12-hour clock with AM/PM and the current culture's month names, with two
            // spaces before the time.
            return string.Format("{0:MMM dd, yyyy  hh:mm:ss tt}", time);
        }

        public static string GetInfoLineAsString(NewsDocSchema.Metadata md)
        {
            if (!string.IsNullOrEmpty(md.InfoLine))
            {
                // Example: "Update" is shown as "( Update )".
                return string.Format("( {0} )", md.InfoLine);
            }
            return "";
        }
    }
}
