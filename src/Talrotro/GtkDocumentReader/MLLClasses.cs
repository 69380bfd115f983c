/*
 * Renders the different paragraph kinds of a document into a WPF BlockCollection. Plain, extended
 * and table paragraphs go through GenericTextParser with a content style, while pre paragraphs are
 * added as one raw run. When parsing throws, each parsing AddToBlock appends a fallback paragraph
 * holding the raw text, traces the error and returns false; otherwise it returns true. The
 * extended variant also floats its first embedded picture or video as a Figure at the start of its
 * first paragraph once the image has loaded.
 */
using System;
using System.Windows;
using System.Windows.Documents;

namespace Talrotro.GtkDocumentReader
{
    #region Generic Block Parsing

    #region MLL Paragraph

    class MllParagraph
    {
        /// <summary>
        /// Parsed blocks are added only after a complete parse, so on failure the fallback
        /// paragraph is the only block appended.
        /// </summary>
        public static bool AddToBlock(BlockCollection block, string text, DocumentStyle style, TagUtil searchHelper)
        {
            try
            {
                var textParser = new GenericTextParser(text, style, searchHelper);
                textParser.AddToBlock(block, "style_content");
            }
            catch (Exception ex)
            {
                // The fallback shows the unparsed text, markup included, in the normal content
                // style.
                Paragraph errorPara = new Paragraph() { Style = style.GetStyle("style_content") };
                errorPara.Inlines.Add(new Run(text));
                System.Diagnostics.Trace.WriteLine("*** ERROR in MLLParagraph: " + ex.Message + " ***", "ERROR");
                block.Add(errorPara);
                return false;
            }
            return true;
        }
    }
    #endregion

    #region MLLEx Paragraph

    class MllExParagraph
    {
        public static bool AddToBlock(BlockCollection block, GtkDocumentSchema.MLLExParagraph paragraph, DocumentStyle style, TagUtil searchHelper)
        {
            try
            {
                var textParser = new GenericTextParser(paragraph.Content, style, searchHelper);
                // A paragraph style "quote" selects style_quote; an empty style falls back to
                // style_content.
                var rootBlocks = textParser.AddToBlock(block, string.IsNullOrEmpty(paragraph.Style) ? "style_content" : "style_" + paragraph.Style);

                // Only the first embedded object is used.
                if (paragraph.EmbeddedObject.Length > 0)
                {
                    // embedded object inside
                    EmbeddedAttachment embeddedAttachment = null;

                    // An item that is neither a picture nor a video leaves embeddedAttachment
                    // null, so SetPicture is skipped below.
                    if (paragraph.EmbeddedObject[0].Obj.Item is GtkDocumentSchema.ObjPicture)
                    {
                        var picInfo = paragraph.EmbeddedObject[0].Obj.Item as GtkDocumentSchema.ObjPicture;
                        embeddedAttachment = new EmbeddedAttachment()
                                                 {
                                                     Caption = picInfo.Caption,
                                                     BbPicId = picInfo.Bbid,
                                                     LinkUri = picInfo.ClickUri,
                                                     Tooltip = picInfo.Tooltip,
                                                     ImgPath = picInfo.Bbid == -99 ? "P:/testuser/tunnel.jpg" : "",
                                                     IsVideo = false,
                                                     WithBorder = paragraph.EmbeddedObject[0].WithBorder
                                                 };
                    }
                    else if (paragraph.EmbeddedObject[0].Obj.Item is GtkDocumentSchema.ObjVideo)
                    {
                        var videoInfo = paragraph.EmbeddedObject[0].Obj.Item as GtkDocumentSchema.ObjVideo;
                        // A video is shown through its preview picture id, with IsVideo set.
                        embeddedAttachment = new EmbeddedAttachment()
                                                 {
                                                     Caption = videoInfo.Caption,
                                                     BbPicId = videoInfo.PreviewBbid,
                                                     LinkUri = videoInfo.ClickUri,
                                                     Tooltip = videoInfo.Tooltip,
                                                     ImgPath = videoInfo.Bbid == -99 ? "D:/bfm2588.gif" : "",
                                                     IsVideo = true,
                                                     WithBorder = paragraph.EmbeddedObject[0].WithBorder
                                                 };
                    }

                    ImageBoxControl imgBoxControl = new ImageBoxControl();
                    imgBoxControl.Style = style.GetStyle("style_picture_box");

                    // The figure starts with zero margin and no size; both are set once the image
                    // has loaded and its size is known.
                    var figure = new System.Windows.Documents.Figure();
                    figure.CanDelayPlacement = false;
                    figure.Margin = new Thickness(0);
                    figure.VerticalAnchor = FigureVerticalAnchor.ParagraphTop;
                    figure.Padding = new Thickness(0);
                    // Alignments other than these three keep the Figure's default horizontal
                    // anchor.
                    switch (paragraph.EmbeddedObject[0].HAlignment)
                    {
                        case GtkDocumentSchema.Alignment.Left:
                            figure.HorizontalAnchor = FigureHorizontalAnchor.ColumnLeft;
                            break;
                        case GtkDocumentSchema.Alignment.Center:
                            figure.HorizontalAnchor = FigureHorizontalAnchor.ColumnCenter;
                            break;
                        case GtkDocumentSchema.Alignment.Right:
                            figure.HorizontalAnchor = FigureHorizontalAnchor.ColumnRight;
                            break;
                    }

                    var blockUIContainer = new BlockUIContainer(imgBoxControl);
                    figure.Blocks.Add(blockUIContainer);

                    InlineCollection imgInlineCollection = null;
                    // With no parsed blocks, an empty paragraph is appended to host the figure.
                    if (rootBlocks.Count == 0)
                    {
                        Paragraph imgPara = new Paragraph();
                        block.Add(imgPara);
                        imgInlineCollection = imgPara.Inlines;
                    }
                    else if (rootBlocks[0] is Paragraph)
                    {
                        imgInlineCollection = (rootBlocks[0] as Paragraph).Inlines;
                    }
                    else if (rootBlocks[0] is List)
                    {
                        List blockAsList = rootBlocks[0] as List;
                        imgInlineCollection = (blockAsList.ListItems.FirstListItem.Blocks.FirstBlock as Paragraph).Inlines;
                    }
                    // Subscribed before SetPicture, so a load that completes during that call
                    // still reaches this handler. The figure is sized in pixels from the control
                    // and inserted ahead of the paragraph's existing inlines.
                    imgBoxControl.ImageLoaded += delegate(object sender)
                    {
                        figure.Width = new FigureLength(imgBoxControl.ControlWidth(), FigureUnitType.Pixel);
                        figure.Height = new FigureLength(imgBoxControl.ControlHeight(), FigureUnitType.Pixel);
                        figure.Margin = new Thickness(10, 0, 10, 10);
                        if (imgInlineCollection.Count == 0)
                            imgInlineCollection.Add(figure);
                        else
                            imgInlineCollection.InsertBefore(imgInlineCollection.FirstInline, figure);
                    };

                    if( embeddedAttachment != null )
                        imgBoxControl.SetPicture(embeddedAttachment);
                }
            }
            catch (Exception ex)
            {
                // If the exception comes after parsing, the parsed blocks are already in block and
                // this fallback is appended after them.
                Paragraph errorPara = new Paragraph() { Style = style.GetStyle("style_content") };
                errorPara.Inlines.Add(new Run(paragraph.Content));
                System.Diagnostics.Trace.WriteLine("*** ERROR in MLLExParagraph: " + ex.Message + " ***", "ERROR");
                block.Add(errorPara);
                return false;
            }
            return true;
        }
    }
    #endregion

    #region PRE and Table Paragraph
    class PreParagraph
    {
        public static bool AddToBlock(BlockCollection block, string text, DocumentStyle style, TagUtil searchHelper)
        {
            // No markup is parsed here; tags and entity text stay literal in the style_pre
            // paragraph.
            Paragraph paragraph = new Paragraph() { Style = style.GetStyle("style_pre") };
            paragraph.Inlines.Add(new Run(text));
            block.Add(paragraph);
            return true;
        }
    }

    class TableParagraph
    {
        public static bool AddToBlock(BlockCollection block, string text, DocumentStyle style, TagUtil searchHelper)
        {
            try
            {
                var textParser = new GenericTextParser(text, style, searchHelper);
                // Lists are turned off for tables, so <ul>, <ol> and <li> are ignored and their
                // text flows into style_pre paragraphs.
                textParser.TagAllowBulletList = false;
                textParser.AddToBlock(block, "style_pre");
            }
            catch (Exception ex)
            {
                Paragraph errorPara = new Paragraph() { Style = style.GetStyle("style_pre") };
                errorPara.Inlines.Add(new Run(text));
                System.Diagnostics.Trace.WriteLine("*** ERROR in TableParagraph: " + ex.Message + " ***", "ERROR");
                block.Add(errorPara);
                return false;
            }
            return true;
        }
    }
    #endregion

    #endregion
}
