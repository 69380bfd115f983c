using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GtkDocumentSchema;
using Section = GtkDocumentSchema.Section;

namespace Talrotro.GtkDocumentReader
{
    /// <summary>
    /// Turns a Document into WPF content. The viewer uses SuggestedColumnMode and OnLayoutChanged
    /// to drive the column layout.
    /// </summary>
    interface ITransformer
    {
        DocumentStyle DocStyle { get; set; }
        FlowDocument ToFD (Document doc, TagUtil searchHelper);
        System.Windows.UIElement GenerateHeader (Document doc);
        ColumnMode SuggestedColumnMode ();
       /// <summary>
        /// this method is called by the viewer when the main section layout has changed
        /// </summary>
        /// <param name="columnWidth">Documents single column with - i.e. column width</param>
        /// <param name="columnCount">Number of columns</param>
        /// <param name="viewerHeight">viewer height</param>
        /// <param name="inPagingMode">Whether we are in paging layout (the viewer uses column scrolling layout if this is set to false)</param>
        void OnLayoutChanged(double columnWidth, int columnCount, double viewerHeight, bool inPagingMode);

        bool IsHeaderTextNullOrEmpty(Document doc);
    }


    /// <summary>
    /// The error document transformer - prints the section titles and the raw section text
    /// </summary>
    class TransformerError : ITransformer
    {
        DocumentStyle _docStyle;
        public TransformerError()
        {
            DocStyle = new DocumentStyle("Style/style_error");
        }

        public DocumentStyle DocStyle
        {
            get { return _docStyle; }
            set { _docStyle = value; }
        }

        public FlowDocument ToFD(Document doc, TagUtil searchHelper)
        {
            FlowDocument ret = new FlowDocument();

            // A null document gives an empty FlowDocument with no style applied.
            if (doc == null) return ret;
            ret.Style = DocStyle.GetStyle("style_document");
            foreach (Section section in doc.Body)
            {
                if (!string.IsNullOrEmpty(section.Header?.Title))
                {
                    Paragraph subtitle = new Paragraph();
                    subtitle.Style = DocStyle.GetStyle("style_header");
                    subtitle.Inlines.Add(new Run(section.Header.Title));
                    ret.Blocks.Add(subtitle);
                }
                foreach (SectionContent ch in section.Content)
                {
                    // Content items that are not strings are passed on as null.
                    PreParagraph.AddToBlock(ret.Blocks, ch.Item as string, this.DocStyle, null);
                }
            }

            return ret;
        }

        public System.Windows.UIElement GenerateHeader(Document doc)
        {
            Label l = new Label();
            l.Style = DocStyle.GetStyle("style_header_label");
            l.Content = "ERROR in document";

            return l;
        }

        public bool IsHeaderTextNullOrEmpty(Document doc)
        {
            // This always returns false, because the fixed error label always has text.
            return false;
        }

        public void OnLayoutChanged(double columnWidth, int columnCount, double viewerHeight, bool inPagingMode)
        {
        }
        public ColumnMode SuggestedColumnMode()
        {
            return ColumnMode.SINGLE;
        }
    }
}
