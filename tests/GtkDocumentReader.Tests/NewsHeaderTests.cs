/*
 * Checks the display strings NewsMetadataUtils builds from news metadata: the byline, the
 * bracketed info line and the formatted timestamp. Each test builds its Metadata directly, without
 * decoding.
 */
using System;
using System.Globalization;
using Talrotro.GtkDocumentReader;
using Xunit;

namespace GtkDocumentReader.Tests
{
    public class NewsHeaderTests
    {
        /// <summary>
        /// The language decides how the byline is worded, so it is set together with the authors.
        /// </summary>
        static NewsDocSchema.Metadata Authors(NewsDocSchema.DocumentLang language, params string[] by)
        {
            return new NewsDocSchema.Metadata { Language = language, By = by };
        }

        [Fact]
        public void ByLineJoinsTheAuthorsInTheDocumentsLanguage()
        {
            // With no authors the byline is empty. In English it starts with By and joins the last
            // author with and; in Russian it is only the comma-joined names.
            Assert.Equal("", NewsMetadataUtils.GetByAsString(Authors(NewsDocSchema.DocumentLang.en)));
            Assert.Equal("By Ann Lee", NewsMetadataUtils.GetByAsString(Authors(NewsDocSchema.DocumentLang.en, "Ann Lee")));
            Assert.Equal("By A, B and C", NewsMetadataUtils.GetByAsString(Authors(NewsDocSchema.DocumentLang.en, "A", "B", "C")));
            Assert.Equal("A, B, C", NewsMetadataUtils.GetByAsString(Authors(NewsDocSchema.DocumentLang.ru, "A", "B", "C")));
        }

        [Fact]
        public void InfoLineIsBracketedOnlyWhenItHasText()
        {
            Assert.Equal("( Update )", NewsMetadataUtils.GetInfoLineAsString(new NewsDocSchema.Metadata { InfoLine = "Update" }));
            Assert.Equal("", NewsMetadataUtils.GetInfoLineAsString(new NewsDocSchema.Metadata()));
        }

        [Fact]
        public void TimestampIsShownInTheGivenZoneOrElseInLocalTime()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Invariant culture fixes the month abbreviation and AM/PM marker the expected text
            // relies on; the finally block restores the previous culture for later tests.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                DateTime stamp = new DateTime(2026, 12, 13, 15, 4, 5, DateTimeKind.Unspecified);
                NewsDocSchema.Metadata md = new NewsDocSchema.Metadata { Timestamp = stamp, TimeZone = 23, TimeZoneSpecified = true };
                // With zone 23 the expected text shows the stored clock time unchanged, in 12-hour
                // form.
                Assert.Equal("Dec 13, 2026  03:04:05 PM", NewsMetadataUtils.GetTimestampAsString(md));

                // Zone 99 makes the result fall back to local time, so the expected text is built
                // the same way instead of being fixed.
                md.TimeZone = 99;
                Assert.Equal(string.Format("{0:MMM dd, yyyy  hh:mm:ss tt}", stamp.ToLocalTime()), NewsMetadataUtils.GetTimestampAsString(md));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
