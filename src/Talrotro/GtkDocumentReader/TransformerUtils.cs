/*
 * Converts the content of a deserialized document into WPF flow-document blocks and is shared by
 * the per-type transformers. DefaultSectionTransform writes the section header, then sends each
 * SectionContent through DefaultSectionContentTransform, which picks a paragraph, table, list or
 * embedded-object routine by the item's ItemElementName. Lists and table cells call back into that
 * dispatcher, so content nests recursively. Each routine appends to the BlockCollection it is
 * given; the section and list routines keep going after a failed item and only fold it into their
 * result. FlushFloats appends a hidden block that ends a float left open by the content.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GtkDocumentSchema;
using Block = System.Windows.Documents.Block;
using Image = System.Windows.Controls.Image;
using List = System.Windows.Documents.List;
using Table = System.Windows.Documents.Table;
using Section = GtkDocumentSchema.Section;

namespace Talrotro.GtkDocumentReader {
    class TransformerUtils {
        /// <summary>
        /// Returns false when the section has no content array, even if a header was already
        /// written; otherwise true only if every item succeeded. Example: with three items where
        /// the second fails, all three are still rendered and the result is false.
        /// </summary>
        public static bool DefaultSectionTransform(Section section, DocumentStyle docStyle, TagUtil tagManager, BlockCollection blocks) {
            // The title is parsed for tags on a single line without bullet lists; if parsing
            // throws, the raw title is added as a plain paragraph so the header text still
            // appears.
            if (!string.IsNullOrEmpty(section.Header?.Title)) {
                try {
                    GenericTextParser textParser = new GenericTextParser(section.Header.Title, docStyle, tagManager) {
                        TagAllowNewLine = false, TagAllowBulletList = false
                    };
                    textParser.AddToBlock(blocks, "style_header");
                } catch (Exception e) {
                    blocks.Add(new Paragraph(new Run(section.Header.Title)));
                    Trace.WriteLine("Error while parsing section header: " + e, "ERROR");
                }
            }

            if (section.Content == null) {
                return false;
            }

            bool isError = false;

            foreach (SectionContent sectionContent in section.Content) {
                if (!DefaultSectionContentTransform(sectionContent, docStyle, tagManager, blocks)) {
                    isError = true;
                }
            }
            // Runs after all items, so the flusher follows the last of them.
            FlushFloats(section.Content, blocks);
            return !isError;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the test is: an MLLEx paragraph holding one or
        /// more embedded objects, or any PRE paragraph. The loop stops at the first match, so at
        /// most one hidden block is appended per call.
        /// </summary>
        private static void FlushFloats(SectionContent[] contents, BlockCollection blocks){
            foreach (SectionContent content in contents){
                if (content.ItemElementName == ItemChoiceType1.MLLExParagraph && (content.Item as MLLExParagraph).EmbeddedObject.Length > 0 || content.ItemElementName == ItemChoiceType1.PREParagraph){
                    //When we arrive at an mllex paragraph with an attachment, we need to add a "flusher" that will end our float.
                    //In paged mode this means the rest of that attachment + float will be added to the next page.
                    //Otherwise the doc will become wider
                    blocks.Add(new BlockUIContainer(new TextBlock() { Visibility = Visibility.Hidden }));
                    break;
                }
            }
        }

        /// <summary>
        /// A Table element may carry either a Table, whose Item is used as preformatted table text,
        /// or a TableDefinition built cell by cell; any other item there, and any element name not
        /// listed, gives false with nothing added.
        /// </summary>
        public static bool DefaultSectionContentTransform(SectionContent sectionContent, DocumentStyle docStyle, TagUtil tagManager, BlockCollection blocks) {
            switch (sectionContent.ItemElementName) {
                case ItemChoiceType1.MLLParagraph:
                    return DefaultMllParagraphTransform(sectionContent.Item as string, docStyle, tagManager, blocks);

                case ItemChoiceType1.MLLExParagraph:
                    return DefaultMllExParagraphTransform(sectionContent.Item as MLLExParagraph, docStyle, tagManager, blocks);

                case ItemChoiceType1.PREParagraph:
                    return PreParagraph.AddToBlock(blocks, sectionContent.Item as string, docStyle, tagManager);

                case ItemChoiceType1.Table:
                    if (sectionContent.Item is GtkDocumentSchema.Table) {
                        GtkDocumentSchema.Table tableSchemaT = sectionContent.Item as GtkDocumentSchema.Table;
                        return DefaultTableStringTransform(tableSchemaT.Item as string, docStyle, tagManager, blocks);
                    } else if (sectionContent.Item is TableDefinition) {
                        return DefaultTableDefinitionTransform(sectionContent.Item as TableDefinition, docStyle, tagManager, blocks);
                    }
                    break;

                case ItemChoiceType1.List:
                    return DefaultListTransform(sectionContent.Item as GtkDocumentSchema.List, docStyle, tagManager, blocks);

                case ItemChoiceType1.EmbeddedObject:
                    return DefaultEmbeddedObjectTransform(sectionContent.Item as EmbeddedObject, docStyle, tagManager, blocks);
            }
            return false;
        }

        public static bool DefaultMllParagraphTransform(string p, DocumentStyle docStyle, TagUtil tagManager, BlockCollection blocks)
        {
            // The replaced sequence is the six literal characters backslash, u, 0, 0, 1, 0 rather
            // than a control character; each occurrence becomes a space before trimming.
            string mllText = p.Replace("\\u0010", " ").Trim();
            return MllParagraph.AddToBlock(blocks, mllText, docStyle, tagManager);
        }

        public static bool DefaultMllExParagraphTransform(MLLExParagraph p, DocumentStyle docStyle, TagUtil tagManager, BlockCollection blocks)
        {
            // The cleaned text is written back into the MLLExParagraph object, so the caller's
            // item is changed rather than copied.
            p.Content = p.Content.Replace("\\u0010", " ").Trim();
            return MllExParagraph.AddToBlock(blocks, p, docStyle, tagManager);
        }

        public static bool DefaultTableStringTransform(string t, DocumentStyle docStyle, TagUtil tagManager, BlockCollection blocks)
        {
            if (!TableParagraph.AddToBlock(blocks, t, docStyle, tagManager)) {
                return false;
            }
            t = t.Replace("\n", "\\u0010");
            // Newlines are first turned into the same literal escape before Utils.NbLines counts
            // lines; a table of 10 or more lines may then break across pages. The cast relies on
            // the block just added by TableParagraph.AddToBlock being a Paragraph.
            if (Utils.NbLines(t) >= 10) {
                //Large tables which were kept together were getting wrapped to the next page, 
                //omitting a column.

                ((Paragraph)blocks.LastBlock).KeepTogether = false;
            }
            return true;
        }

        /// <summary>
        /// Builds a WPF table from rows of cells, each cell's content going through
        /// DefaultSectionContentTransform into the cell's blocks; that result is not checked, and
        /// the method always returns true.
        /// </summary>
        static bool DefaultTableDefinitionTransform(TableDefinition td, DocumentStyle docStyle, TagUtil tagManager, BlockCollection blocks) {
            Table table = new Table() { Style = docStyle.GetStyle("style_table_default") };

            foreach (GtkDocumentSchema.TableRow tableRow in td.Rows) {
                table.RowGroups.Add(new TableRowGroup());

                var row = new System.Windows.Documents.TableRow();
                table.RowGroups[0].Rows.Add(row);

                foreach (GtkDocumentSchema.TableCell tableCell in tableRow.Cells) {
                    var cell = new System.Windows.Documents.TableCell();
                    // For header rows the style_content key is remapped to
                    // style_table_default_header only while this cell renders, and removed right
                    // after so later cells and content get the normal style.
                    if (tableRow.IsHeaderRow)
                        docStyle.AddOverride("style_content", "style_table_default_header");
                    DefaultSectionContentTransform(tableCell.Content, docStyle, tagManager, cell.Blocks);
                    if (tableRow.IsHeaderRow)
                        docStyle.DelOverride("style_content");

                    
                    // The cell style name is style_table_, then td.Style or default, then _header
                    // or _cell; for example Style "grid" on a body row gives
                    // style_table_grid_cell, and no Style on a header row gives
                    // style_table_default_header.
                    string cellStyle = "style_table_default";
                    if (!string.IsNullOrEmpty(td.Style)) {
                        cellStyle = "style_table_" + td.Style;
                    }
                    if (tableRow.IsHeaderRow) {
                        cellStyle += "_header";
                    }
                    else {
                        cellStyle += "_cell";
                    }
                    cell.Style = docStyle.GetStyle(cellStyle);

                    row.Cells.Add(cell);
                }
            }

            blocks.Add(table);
            return true;
        }

        /// <summary>
        /// Builds one WPF list, added to blocks before its items are filled, with one ListItem per
        /// entry of Items and one per inner array of ListItems; when both are present, Items come
        /// first. Returns false if any item's content fails, but every item is still added.
        /// </summary>
        static bool DefaultListTransform(GtkDocumentSchema.List l, DocumentStyle docStyle, TagUtil tagManager, BlockCollection blocks) {
            //Declare a var isError that lets us keep track of whether there was an error adding any block
            bool isError = false;

            //Create our wpf list
            List newList = new List { Style = docStyle.GetStyle("style_bulletlist") };  

            //This a) maps the xml string we get into the enum for type, and b) tells the rendering system how to show each type
            switch (l.Type) {
                // A missing type gives discs, the same as "disc"; any unknown string gives no
                // marker at all.
                case null:
                    newList.MarkerStyle = TextMarkerStyle.Disc;
                    break;
                case "box":
                    newList.MarkerStyle = TextMarkerStyle.Box;
                    break;
                case "circle":
                    newList.MarkerStyle = TextMarkerStyle.Circle;
                    break;
                case "disc":
                    newList.MarkerStyle = TextMarkerStyle.Disc;
                    break;
                case "square":
                    newList.MarkerStyle = TextMarkerStyle.Square;
                    break;
                case "decimal":
                    newList.MarkerStyle = TextMarkerStyle.Decimal;
                    break;
                case "lower_latin":
                    newList.MarkerStyle = TextMarkerStyle.LowerLatin;
                    break;
                case "lower_roman":
                    newList.MarkerStyle = TextMarkerStyle.LowerRoman;
                    break;
                case "upper_latin":
                    newList.MarkerStyle = TextMarkerStyle.UpperLatin;
                    break;
                case "upper_roman":
                    newList.MarkerStyle = TextMarkerStyle.UpperRoman;
                    break;
                default:
                    newList.MarkerStyle = TextMarkerStyle.None;
                    break;
            }

            blocks.Add(newList);

            //List items may come in either of two formats, so both are handled.
            
            //Handle BBEEProc format
            if (l.Items != null)
                foreach (SectionContent ci in l.Items) {
                    ListItem bl = new ListItem{ Style = docStyle.GetStyle("style_bulletlistitem_content") };
                    if (!DefaultSectionContentTransform(ci, docStyle, tagManager, bl.Blocks)) isError = true;
                    // Each item gets its own flusher check, so a float started inside an item ends
                    // within that item.
                    FlushFloats(new SectionContent[] {ci}, bl.Blocks);
                    newList.ListItems.Add(bl);
                }

            //Handle news format
            if (l.ListItems != null)
                foreach (SectionContent[] cia in l.ListItems) {
                    ListItem bl = new ListItem { Style = docStyle.GetStyle("style_bulletlistitem_content") };
                    foreach (SectionContent ci in cia) {
                        if (!DefaultSectionContentTransform(ci, docStyle, tagManager, bl.Blocks)) isError = true;
                    }
                    FlushFloats(cia, bl.Blocks);
                    newList.ListItems.Add(bl);
                }

            //Remove the top margin of the first block and the bottom margin of the last block in every item but the last
            foreach (ListItem li in newList.ListItems) {
                // The last item is found by reference, and items with no blocks are left
                // untouched.
                if (li == newList.ListItems.LastListItem)
                    break;
                if (li.Blocks.Count > 0) {
                    Thickness margin = li.Blocks.FirstBlock.Margin;
                    li.Blocks.FirstBlock.Margin = new Thickness(margin.Left, 0, margin.Right, margin.Bottom);
                    margin = li.Blocks.LastBlock.Margin;
                    li.Blocks.LastBlock.Margin = new Thickness(margin.Left, margin.Top, margin.Right, 0);
                }
            }

            return !isError;
        }

        /// <summary>
        /// Pictures and videos both become an EmbeddedAttachment; a video uses its preview id as
        /// the picture id and is flagged as video. Any other object leaves attachment null, and the
        /// empty image box is still placed.
        /// </summary>
        public static bool DefaultEmbeddedObjectTransform(EmbeddedObject eo, DocumentStyle docStyle, TagUtil tagManager, BlockCollection blocks) {
            //Setup our EmbeddedAttachment (we may need it...)
            EmbeddedAttachment attachment = null;

            if (eo.Obj.Item is ObjPicture) {
                ObjPicture pic = eo.Obj.Item as ObjPicture;
                attachment = new EmbeddedAttachment {
                    Caption = pic.Caption,
                    BbPicId = pic.Bbid,
                    LinkUri = pic.ClickUri,
                    Tooltip = pic.Tooltip,
                    ImgPath = pic.Bbid == -99 ? "P:/sampleuser/burger-yahoo.jpg" : "",
                    IsVideo = false,
                    WithBorder = eo.WithBorder
                };
            } else if (eo.Obj.Item is ObjVideo) {
                ObjVideo vid = eo.Obj.Item as ObjVideo;
                attachment = new EmbeddedAttachment {
                    Caption = vid.Caption,
                    BbPicId = vid.PreviewBbid,
                    LinkUri = vid.ClickUri,
                    Tooltip = vid.Tooltip,
                    ImgPath = vid.Bbid == -99 ? "P:/sampleuser/burger-yahoo.jpg" : "",
                    IsVideo = true,
                    WithBorder = eo.WithBorder
                };
            }

            ImageBoxControl imgBoxControl = new ImageBoxControl {
                Style = docStyle.GetStyle("style_picture_box"),
            };

            // Width and height are set only later, from the image control's size when ImageLoaded
            // fires; an HAlignment other than Left, Center or Right keeps the figure's default
            // anchor.
            Figure fig = new Figure {
                CanDelayPlacement = false,
                Margin = new Thickness(0),
                VerticalAnchor = FigureVerticalAnchor.ParagraphTop,
                Padding = new Thickness(0)
            };
            switch (eo.HAlignment) {
                case Alignment.Left:
                    fig.HorizontalAnchor = FigureHorizontalAnchor.ColumnLeft;
                    break;
                case Alignment.Center:
                    fig.HorizontalAnchor = FigureHorizontalAnchor.ColumnCenter;
                    break;
                case Alignment.Right:
                    fig.HorizontalAnchor = FigureHorizontalAnchor.ColumnRight;
                    break;
            }
            BlockUIContainer buic = new BlockUIContainer(imgBoxControl);
            fig.Blocks.Add(buic);
            // A figure is an inline, so a paragraph places it in the outer blocks.
            blocks.Add(new Paragraph(fig));

            // Attaching the handler before SetPicture means an ImageLoaded raised during that call
            // is still handled.
            imgBoxControl.ImageLoaded += delegate(object sender) {
                fig.Width = new FigureLength(imgBoxControl.ControlWidth(), FigureUnitType.Pixel);
                fig.Height = new FigureLength(imgBoxControl.ControlHeight(), FigureUnitType.Pixel);
            };

            if (attachment != null) {
                imgBoxControl.SetPicture(attachment);
            }

            // Always reports success, including when no attachment was set.
            return true;
        }
    }
}
