/*
 * Renders help documents into a WPF FlowDocument using the Style/style_help styles, handing each
 * body section in order to TransformerUtils.DefaultSectionTransform.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Talrotro.GtkDocumentReader.Schema;
using GtkDocumentSchema;
using FlowDocument = System.Windows.Documents.FlowDocument;
using Image = System.Windows.Controls.Image;
using Section = GtkDocumentSchema.Section;

namespace Talrotro.GtkDocumentReader {
    class TransformerHelp : ITransformer {
        public TransformerHelp() {
            DocStyle = new DocumentStyle("Style/style_help");
        }

        public DocumentStyle DocStyle { get; set; }

        private Document _doc;
        private HlDocSchema.Metadata _metadata;
        private FlowDocument _fd;
        private bool _errorWhileGenerating;

        /// <summary>
        /// Each call resets the stored document, flow document and error flag, so one instance can
        /// render several documents in turn; a failed section sets the flag but the loop continues
        /// with the rest.
        /// </summary>
        public FlowDocument ToFD(Document doc, TagUtil searchHelper) {
            _doc = doc;
            _fd = new FlowDocument { Style = DocStyle.GetStyle("style_document") };

            _errorWhileGenerating = false;
            foreach (Section section in doc.Body) {
                if (!TransformerUtils.DefaultSectionTransform(section, DocStyle, searchHelper, _fd.Blocks)){
                    _errorWhileGenerating = true;
                }
            }

            return _fd;
        }

        /// <summary>
        /// The header is an empty styled label, and IsHeaderTextNullOrEmpty answers true whatever
        /// the document holds.
        /// </summary>
        public UIElement GenerateHeader(Document doc) {
            return new Label{Style = DocStyle.GetStyle("style_header_label")};
        }

        public bool IsHeaderTextNullOrEmpty(Document doc) {
            return true;
        }

        /// <summary>
        /// Layout changes are ignored, and scrolling is the suggested column mode.
        /// </summary>
        public void OnLayoutChanged(double columnWidth, int columnCount, double viewerHeight, bool inPagingMode) {
        }

        public ColumnMode SuggestedColumnMode(){
            return ColumnMode.SCROLLING;
        }
    }
}
