/*
 * Renders hr documents into a WPF FlowDocument styled from Style/style_hr; apart from the style
 * file it behaves like the help transformer, passing each body section to
 * TransformerUtils.DefaultSectionTransform.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GtkDocumentSchema;
using FlowDocument = System.Windows.Documents.FlowDocument;
using Image = System.Windows.Controls.Image;
using Section = GtkDocumentSchema.Section;

namespace Talrotro.GtkDocumentReader {
    class TransformerHr : ITransformer {
        public TransformerHr() {
            DocStyle = new DocumentStyle("Style/style_hr");
        }

        public DocumentStyle DocStyle { get; set; }

        private Document _doc;
        private FlowDocument _fd;
        private bool _errorWhileGenerating;

        /// <summary>
        /// Fields are reset on each call; the error flag turns true if any section reports failure,
        /// while rendering still continues with the remaining sections.
        /// </summary>
        public FlowDocument ToFD(Document doc, TagUtil searchHelper) {
            _doc = doc;
            _fd = new FlowDocument { Style = DocStyle.GetStyle("style_document") };
            _errorWhileGenerating = false;

            foreach (Section section in doc.Body) {
                if (!TransformerUtils.DefaultSectionTransform(section, DocStyle, searchHelper, _fd.Blocks)) {
                    _errorWhileGenerating = true;
                }
            }

            return _fd;
        }

        /// <summary>
        /// Returns a label carrying only a style and no content, in line with
        /// IsHeaderTextNullOrEmpty always answering true.
        /// </summary>
        public UIElement GenerateHeader(Document doc) {
            Label l = new Label{Style = DocStyle.GetStyle("style_header_label")};
            return l;
        }

        public bool IsHeaderTextNullOrEmpty(Document doc) {
            return true;
        }

        public void OnLayoutChanged(double columnWidth, int columnCount, double viewerHeight, bool inPagingMode) {
        }

        public ColumnMode SuggestedColumnMode() {
            return ColumnMode.SCROLLING;
        }
    }
}
