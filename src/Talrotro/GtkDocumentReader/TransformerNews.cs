using System;
using System.Windows;
using System.Windows.Controls;
using Talrotro.GtkDocumentReader.Schema;
using GtkDocumentSchema;
using FlowDocument = System.Windows.Documents.FlowDocument;
using Section = GtkDocumentSchema.Section;

namespace Talrotro.GtkDocumentReader {
    class TransformerNews : ITransformer {
        /// <summary>
        /// Each instance loads its own copy of the news style dictionary.
        /// </summary>
        public TransformerNews() {
            DocStyle = new DocumentStyle("Style/style_news");
        }

        public DocumentStyle DocStyle { get; set; }

        private NewsDocSchema.Metadata _metadata;

        public FlowDocument ToFD(Document doc, TagUtil searchHelper) {
            // The news metadata comes BER-encoded in MetadataAgg; without it the header has no text.
            _metadata = doc.MetadataAgg != null && doc.MetadataAgg.Length > 0
                ? NewsDocBerDecoder.DecodeBer(doc.MetadataAgg)
                : new NewsDocSchema.Metadata();
            FlowDocument fd = new FlowDocument { Style = DocStyle.GetStyle("style_document") };

            foreach (Section section in doc.Body) {
                TransformerUtils.DefaultSectionTransform(section, DocStyle, searchHelper, fd.Blocks);
            }

            return fd;
        }

        public UIElement GenerateHeader(Document doc) {
            // Headline, by-line, timestamp and info line, one line each; empty lines are left out.
            StackPanel header = new StackPanel();
            string[] lines = {
                _metadata.Headline,
                NewsMetadataUtils.GetByAsString(_metadata),
                _metadata.Timestamp == default(DateTime) ? null : NewsMetadataUtils.GetTimestampAsString(_metadata),
                NewsMetadataUtils.GetInfoLineAsString(_metadata)
            };
            foreach (string line in lines) {
                if (!string.IsNullOrEmpty(line)) {
                    header.Children.Add(new Label { Content = line, Style = DocStyle.GetStyle("style_header_label") });
                }
            }
            return header;
        }

        public bool IsHeaderTextNullOrEmpty(Document doc) {
            // Before the first ToFD there is no metadata, and so no header text.
            return _metadata == null || string.IsNullOrEmpty(_metadata.Headline);
        }

        /// <summary>
        /// The header and body need no change when the layout changes.
        /// </summary>
        public void OnLayoutChanged(double columnWidth, int columnCount, double viewerHeight, bool inPagingMode) {
        }

        public ColumnMode SuggestedColumnMode() {
            // A column mode given by the document wins; AUTO leaves the choice to the viewer's
            // own auto-columning.
            if (_metadata != null && _metadata.ColumnModeSpecified) {
                return (ColumnMode)Enum.Parse(typeof(ColumnMode), _metadata.ColumnMode.ToString());
            }
            return ColumnMode.AUTO;
        }
    }
}
