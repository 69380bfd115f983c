/*
 * Turns a BER-encoded request into a Properties object by decoding it against a BDE schema built
 * from an XSD embedded in the assembly, and can also turn an XML-form request into those BER
 * bytes. DecodeBer loads the schema into a static field on first use, decodes the top "Request"
 * aggregate and copies the optional document and view options field by field. Document metadata
 * goes through DecodeDocumentMetadata and the body through DecodeBodyAggregate, which calls
 * DecodeSectionContent; that method recurses for table cells and list items and uses
 * DecodeEmbeddedObject for pictures and videos. ConvertXmlEncodedToBer finds the Request element,
 * adds a namespace, decodes it as XML with the same schema and re-encodes it as BER under the top
 * type DecodeBer expects. Across the decoders, a field whose aggregate reports isNull is skipped,
 * so the target keeps its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using BDE = BloombergLP.BDE;
using System.Windows;
using System.IO;
using System.Xml.Serialization;
using GtkDocumentSchema;
using System.Diagnostics;
using System.Reflection;
using System.Resources;

namespace Talrotro.GtkDocumentReader.Schema
{
    /// <summary>
    /// This class is responsible for encoding and 
    /// decoding BER data in terms of document via 
    /// BDE schema.
    /// </summary>
    class GtkDocumentBerDecoder
    {
        /// <summary>
        /// Shared by every DecodeBer call and built from the embedded XSD on first use. GetSchema
        /// returns null when loading fails, so this stays null and the next call tries to load it
        /// again.
        /// </summary>
        private static BDE.bdemSchema _schema = null;

        /// <summary>
        /// Decode BER encoded document request. 
        /// </summary>
        /// <param name="data">Input BER encoded data</param>
        /// <returns>Decoded Gtk document request</returns>
        public static Properties DecodeBer(byte[] data)
        {
            // get schema object
            if (_schema == null)
            {
                // Lazy load. If GetSchema fails again, _schema is still null when it is passed to
                // the aggregate constructor below.
                _schema = GetSchema();
            }

            // store result in new created properties object
            Properties properties = new Properties();

            // 1. Create a bcemAggregate object of the top-level type, then decode the BER data into it
            BDE.bcemAggregate top_aggregate = new BDE.bcemAggregate(_schema, "Request");

            // 2. The aggregate object mirrors the data described by the schema. 
            //    You can access nested aggregates using the bcemAggregate::field accessor.
            top_aggregate.BerDecode(data);

            // Document is optional. When it is absent, properties.Document stays null and only the
            // view options below are filled in.
            if (!top_aggregate.field("Document").isNull)
            {
                // A Document object exists only when the request carries one, so callers must
                // check properties.Document for null before using it.
                properties.Document = new Document();
                BDE.bcemAggregate document_aggregate = top_aggregate.field("Document");

                // asArray yields a System.Array of element values, and each one is narrowed with
                // Convert.ToByte, which throws OverflowException outside 0..255. For example,
                // elements {1, 255} become byte[] {1, 255}.
                System.Array dataArray = document_aggregate.field("MetadataAgg").asArray();
                properties.Document.MetadataAgg = new byte[dataArray.Length];
                for (int i = 0; i < dataArray.Length; i++)
                {
                    properties.Document.MetadataAgg[i] = Convert.ToByte(dataArray.GetValue(i));
                }

                // Null when the Metadata field is absent, because DecodeDocumentMetadata returns
                // null for a null aggregate.
                properties.Document.Metadata = DecodeDocumentMetadata(document_aggregate.field("Metadata"));

                BDE.bcemAggregate type_aggregate = document_aggregate.field("Type");
                if (!type_aggregate.isNull)
                {
                    properties.Document.Type = type_aggregate.asString();
                }

                // The body can arrive in two forms: as a nested BER blob in BodyAgg or as an
                // inline Body aggregate. BodyAgg is checked first and wins when both are present.
                BDE.bcemAggregate body_agg_aggregate = document_aggregate.field("BodyAgg");
                if (!body_agg_aggregate.isNull)
                {
                    System.Array array = body_agg_aggregate.asArray();
                    properties.Document.BodyAgg = new byte[array.Length];
                    for (int i = 0; i < array.Length; i++ )
                    {
                        properties.Document.BodyAgg[i] = Convert.ToByte(array.GetValue(i));
                    }

                    // The BodyAgg bytes are their own BER encoding of the schema's "Body" type, so
                    // they need a second aggregate and decode pass. The raw bytes stay in BodyAgg
                    // next to the decoded Sections.
                    BDE.bcemAggregate body_aggregate = new BDE.bcemAggregate(_schema, "Body");
                    body_aggregate.BerDecode(properties.Document.BodyAgg);
                    properties.Document.Body = DecodeBodyAggregate(body_aggregate);
                }
                else
                {
                    // Inline form. DecodeBodyAggregate returns null for a null aggregate, so Body
                    // stays null when neither form is present.
                    properties.Document.Body = DecodeBodyAggregate(document_aggregate.field("Body"));
                }
            }

            // The view options below share one pattern: skip when null, otherwise copy. For
            // enum-valued options the matching Specified flag is set, because an enum value cannot
            // itself show that it is absent.
            BDE.bcemAggregate field_aggregate = top_aggregate.field("ColumnMode");
            if (!field_aggregate.isNull)
            {
                properties.ColumnModeSpecified = true;

                // Matching is exact and case-sensitive. A string that hits no case leaves
                // ColumnMode as the new Properties had it, while ColumnModeSpecified is already
                // true.
                switch (field_aggregate.asString())
                {
                    case "SINGLE":
                        properties.ColumnMode = ColumnMode.SINGLE;
                        break;

                    case "MULTIPLE":
                        properties.ColumnMode = ColumnMode.MULTIPLE;
                        break;

                    case "AUTO":
                        properties.ColumnMode = ColumnMode.AUTO;
                        break;

                    case "SCROLLING":
                        properties.ColumnMode = ColumnMode.SCROLLING;
                        break;
                }
            }
            
            field_aggregate = top_aggregate.field("Style");
            if (!field_aggregate.isNull) 
            {
                // A string option needs no Specified flag, because a null reference already means
                // absent.
                properties.Style = field_aggregate.asString();
            }

            field_aggregate = top_aggregate.field("TextSize");
            if (!field_aggregate.isNull)
            {
                properties.TextSizeSpecified = true;                
                // These are the six text sizes, matched the same exact, case-sensitive way as
                // ColumnMode.
                switch(field_aggregate.asString())
                {
                    case "EXTRA_SMALL":
                        properties.TextSize = TextSize.EXTRA_SMALL;
                        break;

                    case "SMALL":
                        properties.TextSize = TextSize.SMALL;
                        break;

                    case "NORMAL":
                        properties.TextSize = TextSize.NORMAL;
                        break;

                    case "LARGE":
                        properties.TextSize = TextSize.LARGE;
                        break;

                    case "EXTRA_LARGE":
                        properties.TextSize = TextSize.EXTRA_LARGE;
                        break;

                    case "EXTRA_EXTRA_LARGE":
                        properties.TextSize = TextSize.EXTRA_EXTRA_LARGE;
                        break;
                }
            }

            field_aggregate = top_aggregate.field("SearchStr");
            if (!field_aggregate.isNull)
            {
                properties.SearchStr = field_aggregate.asString();
            }

            field_aggregate = top_aggregate.field("SearchReq");
            if (!field_aggregate.isNull)
            {
                // The flag is set before the switch, so an unmatched string still marks SearchReq
                // as present.
                properties.SearchReqSpecified = true;

                switch (field_aggregate.asString())
                {
                    case "SEARCH_FIRST":
                        properties.SearchReq = SearchActionType.SEARCH_FIRST;
                        break;

                    case "SEARCH_LAST":
                        properties.SearchReq = SearchActionType.SEARCH_LAST;
                        break;

                    case "SEARCH_PREV":
                        properties.SearchReq = SearchActionType.SEARCH_PREV;
                        break;

                    case "SEARCH_NEXT":
                        properties.SearchReq = SearchActionType.SEARCH_NEXT;
                        break;
                }
            }

            field_aggregate = top_aggregate.field("NavigateTag");
            if (!field_aggregate.isNull)
            {                
                // NavigateTag has no Specified flag; a non-null object marks it as present.
                // TagName and Direction are read without their own null checks.
                properties.NavigateTag = new NavigateTypeRequest() { TagName = field_aggregate.field("TagName").asString() };
                // Direction uses the same four action names as SearchReq; an unmatched name leaves
                // Direction at its default.
                switch (field_aggregate.field("Direction").asString())
                {
                    case "SEARCH_FIRST":
                        properties.NavigateTag.Direction = SearchActionType.SEARCH_FIRST;
                        break;

                    case "SEARCH_LAST":
                        properties.NavigateTag.Direction = SearchActionType.SEARCH_LAST;
                        break;

                    case "SEARCH_PREV":
                        properties.NavigateTag.Direction = SearchActionType.SEARCH_PREV;
                        break;

                    case "SEARCH_NEXT":
                        properties.NavigateTag.Direction = SearchActionType.SEARCH_NEXT;
                        break;
                }
            }

            field_aggregate = top_aggregate.field("Scale");
            if (!field_aggregate.isNull)
            {
                properties.ScaleSpecified = true;
                // Scale is a bool, so ScaleSpecified is what tells an explicit false apart from
                // absent.
                properties.Scale = field_aggregate.asBool();                
            }

            // Fields absent from the request stay at the defaults of the new Properties.
            return properties;
        }

        /// <summary>
        /// Decode a SectionContent from aggregate
        /// </summary>
        /// <param name="aggregate"></param>
        /// <returns></returns>
        private static SectionContent DecodeSectionContent(BDE.bcemAggregate aggregate)
        {
            // SectionContent is a choice. The first non-null alternative, in the order
            // MLLParagraph, PREParagraph, Table, MLLExParagraph, List, EmbeddedObject, sets
            // ItemElementName and Item. When none is present, the object comes back with Item
            // null.
            SectionContent sectionContent = new SectionContent();

            if (!aggregate.field("MLLParagraph").isNull)
            {
                sectionContent.ItemElementName = ItemChoiceType1.MLLParagraph;
                sectionContent.Item = aggregate.field("MLLParagraph").asString();
            }
            else if (!aggregate.field("PREParagraph").isNull)
            {
                sectionContent.ItemElementName = ItemChoiceType1.PREParagraph;
                sectionContent.Item = aggregate.field("PREParagraph").asString();
            }
            else if (!aggregate.field("Table").isNull)
            {
                BDE.bcemAggregate tableAggregate = aggregate.field("Table");
                sectionContent.ItemElementName = ItemChoiceType1.Table;

                // Table is itself a choice between a plain string form and a cell grid. When
                // neither is present, ItemElementName is Table but Item stays null.
                if (!tableAggregate.field("AsString").isNull)
                {
                    sectionContent.Item = new GtkDocumentSchema.Table() { Item = tableAggregate.field("AsString").asString() };
                }
                else if (!tableAggregate.field("AsCells").isNull)
                {
                    TableDefinition table = new TableDefinition();
                    BDE.bcemAggregate tableDefAggregate = tableAggregate.field("AsCells");
                    // IsNullOrEmpty maps both null and "" to "", so table.Style is never null. For
                    // example, an absent Style yields "".
                    table.Style = (string.IsNullOrEmpty(tableDefAggregate.field("Style").asString()) ? "" : tableDefAggregate.field("Style").asString());

                    BDE.bcemAggregate columnWidthsAggregate = tableDefAggregate.field("ColumnWidths");
                    // One width per element of the ColumnWidths array aggregate, read through its
                    // integer indexer.
                    table.ColumnWidths = new int[columnWidthsAggregate.length];
                    for (int i = 0; i < table.ColumnWidths.Length; ++i)
                    {
                        table.ColumnWidths[i] = columnWidthsAggregate[i].asInt();
                    }

                    BDE.bcemAggregate rowsAggregate = tableDefAggregate.field("Rows");
                    table.Rows = new TableRow[rowsAggregate.length];
                    for (int i = 0; i < table.Rows.Length; ++i)
                    {
                        TableRow tableRow = new TableRow();
                        // The short-circuit makes an absent IsHeaderRow read as false, so only an
                        // explicit true marks a header row.
                        tableRow.IsHeaderRow = !rowsAggregate[i].field("IsHeaderRow").isNull && rowsAggregate[i].field("IsHeaderRow").asBool();

                        BDE.bcemAggregate cellsAggregate = rowsAggregate[i].field("Cells");
                        tableRow.Cells = new TableCell[cellsAggregate.length];
                        for (int j = 0; j < tableRow.Cells.Length; ++j)
                        {
                            tableRow.Cells[j] = new TableCell();
                            // An absent ColumnSpan counts as 1, so a cell without a span takes
                            // exactly one column.
                            tableRow.Cells[j].ColumnSpan = (cellsAggregate[j].field("ColumnSpan").isNull ? 1 : cellsAggregate[j].field("ColumnSpan").asInt());
                            // A cell's content is itself a SectionContent, so tables can hold
                            // paragraphs, lists or further tables. The recursion depth is set only
                            // by the input.
                            tableRow.Cells[j].Content = DecodeSectionContent(cellsAggregate[j].field("Content"));
                        }
                        table.Rows[i] = tableRow;
                    }
                    sectionContent.Item = table;
                }
            }
            else if (!aggregate.field("MLLExParagraph").isNull)
            {
                BDE.bcemAggregate mllExParagraphAggregate = aggregate.field("MLLExParagraph");
                sectionContent.ItemElementName = ItemChoiceType1.MLLExParagraph;

                // The EmbeddedObject array is sized from that field's element count. Content and
                // Style are copied as they come, with no empty-string substitution.
                MLLExParagraph mllExParagraph = new MLLExParagraph() { Content = mllExParagraphAggregate.field("Content").asString(), Style = mllExParagraphAggregate.field("Style").asString(), EmbeddedObject = new EmbeddedObject[mllExParagraphAggregate.field("EmbeddedObject").length] };
                for (int i = 0; i < mllExParagraph.EmbeddedObject.Length; ++i)
                {
                    // Each element goes through DecodeEmbeddedObject, the same routine used for a
                    // standalone EmbeddedObject choice.
                    mllExParagraph.EmbeddedObject[i] = DecodeEmbeddedObject(mllExParagraphAggregate.field("EmbeddedObject")[i]);
                }

                sectionContent.Item = mllExParagraph;
            }
            else if (!aggregate.field("List").isNull)
            {
                BDE.bcemAggregate listAggregate = aggregate.field("List");
                sectionContent.ItemElementName = ItemChoiceType1.List;

                GtkDocumentSchema.List list = new GtkDocumentSchema.List() {Type = listAggregate.field("Type").asString()};

                BDE.bcemAggregate itemsAggregate = listAggregate.field("Items");                
                // A missing Items sequence becomes an empty array rather than null, so consumers
                // can iterate it directly.
                if(itemsAggregate.isNull)
                {
                    list.Items = new SectionContent[0];
                }
                else{
                    list.Items = new SectionContent[itemsAggregate.length];
                    for(int i = 0; i < itemsAggregate.length; ++i)
                    {
                        list.Items[i] = DecodeSectionContent(itemsAggregate[i]);
                    }
                }

                BDE.bcemAggregate listItemsAggregate = listAggregate.field("ListItems");
                if (listItemsAggregate.isNull)
                {
                    // A missing ListItems likewise becomes an empty jagged array.
                    list.ListItems = new SectionContent[0][];
                }
                else
                {
                    // ListItems is jagged: each entry holds its own "Items" sequence. For example,
                    // two list items with 3 and 1 contents give inner arrays of length 3 and 1.
                    list.ListItems = new SectionContent[listItemsAggregate.length][];
                    for (int i = 0; i < listItemsAggregate.length; ++i)
                    {
                        BDE.bcemAggregate itemsAggregateinner = listItemsAggregate[i].field("Items");

                        list.ListItems[i] = new SectionContent[itemsAggregateinner.length];
                        for (int j = 0; j < itemsAggregateinner.length; ++j)
                        {
                            // Each inner item recurses, so a list item can contain nested lists or
                            // tables.
                            list.ListItems[i][j] = DecodeSectionContent(itemsAggregateinner[j]);
                        }
                    }
                }
                sectionContent.Item = list;
            }
            else if (!aggregate.field("EmbeddedObject").isNull)
            {
                sectionContent.ItemElementName = ItemChoiceType1.EmbeddedObject;
                // A standalone embedded object uses the same decoder as the objects inside
                // MLLExParagraph.
                sectionContent.Item = DecodeEmbeddedObject(aggregate.field("EmbeddedObject"));
            }
            // Holds whichever alternative was found first, or an empty choice when none was
            // present.
            return sectionContent;
        }

        private static EmbeddedObject DecodeEmbeddedObject(BDE.bcemAggregate aggregate)
        {
            EmbeddedObject embeddedContent = new EmbeddedObject();
            // Alignment names are matched exactly and case-sensitively; any other value leaves
            // HAlignment at its default.
            switch (aggregate.field("HAlignment").asString())
            {
                case "Left":
                    embeddedContent.HAlignment = Alignment.Left;
                    break;

                case "Center":
                    embeddedContent.HAlignment = Alignment.Center;
                    break;

                case "Right":
                    embeddedContent.HAlignment = Alignment.Right;
                    break;
            }

            // WithBorder is set only when present, otherwise it keeps the default of the new
            // EmbeddedObject.
            BDE.bcemAggregate withborderAggregate = aggregate.field("WithBorder");
            if (!withborderAggregate.isNull)
            {
                embeddedContent.WithBorder = withborderAggregate.asBool();
            }

            // Obj is a choice: Picture is checked before Video, and when neither is present Obj
            // stays null.
            BDE.bcemAggregate objectAggregate = aggregate.field("Obj");
            if (!objectAggregate.field("Picture").isNull)
            {
                BDE.bcemAggregate pictureAggregate = objectAggregate.field("Picture");
                // Caption, ClickUri and Tooltip are turned from null or empty into "", so these
                // string properties are never null. Bbid is read as an int.
                embeddedContent.Obj = new ObjectItem()
                {
                    Item = new ObjPicture()
                    {
                        Bbid = pictureAggregate.field("Bbid").asInt(),
                        Caption = string.IsNullOrEmpty(pictureAggregate.field("Caption").asString()) ? "" : pictureAggregate.field("Caption").asString(),
                        ClickUri = string.IsNullOrEmpty(pictureAggregate.field("ClickUri").asString()) ? "" : pictureAggregate.field("ClickUri").asString(),
                        Tooltip = string.IsNullOrEmpty(pictureAggregate.field("Tooltip").asString()) ? "" : pictureAggregate.field("Tooltip").asString()
                    }
                };
            }
            else if (!objectAggregate.field("Video").isNull)
            {
                BDE.bcemAggregate videoAggregate = objectAggregate.field("Video");
                // Same shape as Picture, plus PreviewBbid read as an int.
                embeddedContent.Obj = new ObjectItem()
                {
                    Item = new ObjVideo()
                    {
                        Bbid = videoAggregate.field("Bbid").asInt(),
                        PreviewBbid = videoAggregate.field("PreviewBbid").asInt(),
                        Caption = string.IsNullOrEmpty(videoAggregate.field("Caption").asString()) ? "" : videoAggregate.field("Caption").asString(),
                        ClickUri = string.IsNullOrEmpty(videoAggregate.field("ClickUri").asString()) ? "" : videoAggregate.field("ClickUri").asString(),
                        Tooltip = string.IsNullOrEmpty(videoAggregate.field("Tooltip").asString()) ? "" : videoAggregate.field("Tooltip").asString()
                    }
                };
            }
            // Returned even when the Obj choice matched nothing.
            return embeddedContent;
        }

        /// <summary>
        /// Decode Body aggregate
        /// </summary>
        /// <param name="aggregate"></param>
        /// <returns></returns>
        private static Section[] DecodeBodyAggregate(BDE.bcemAggregate aggregate)
        {
            // Null here marks an absent body, which differs from a body with no sections (the
            // empty array below).
            if (aggregate.isNull) return null;
            
            BDE.bcemAggregate section = aggregate.field("Section");
            if (section.isNull)
            {
                return new Section[0];
            }
            // Section is an array aggregate, and each element yields one Section.
            Section[] sectionArray = new Section[section.length];
            for (int index = 0; index < section.length; ++index)
            {
                Section assembleSection = new Section();
                BDE.bcemAggregate header = section[index].field("Header");
                // A Header is created only when present, and its Title is set only when that is
                // present too.
                if (!header.isNull)
                {
                    assembleSection.Header = new SectionHeader();
                    BDE.bcemAggregate title = header.field("Title");
                    if(!title.isNull)
                    {
                        assembleSection.Header.Title = title.asString();
                    }
                }

                BDE.bcemAggregate sectionContentAggregate = section[index].field("Content");
                // When Content is absent it is left null rather than set to an empty array, unlike
                // the Section case above.
                if (!sectionContentAggregate.isNull)
                {
                    assembleSection.Content = new SectionContent[sectionContentAggregate.length];
                    for (int j = 0; j < sectionContentAggregate.length; ++j)
                    {
                        // Each content item is decoded on its own and may recurse into tables and
                        // lists.
                        assembleSection.Content[j] = DecodeSectionContent(sectionContentAggregate[j]);
                    }
                }
                sectionArray[index] = assembleSection;
            }
            return sectionArray;
        }
        /// <summary>
        /// Decode document metadata aggregate to metadata array
        /// </summary>
        /// <param name="aggregate"></param>
        /// <returns></returns>
        private static MetaDataNameValue[] DecodeDocumentMetadata(BDE.bcemAggregate aggregate)
        {
            // Null marks absent metadata. A nested theAggregate whose "elements" is null also
            // yields null through this check.
            if (aggregate.isNull) return null;
                       
            // The aggregate is an array whose elements are name/value pairs, copied one for one
            // into the result.
            int count = aggregate.length;
            MetaDataNameValue[] metadata = new MetaDataNameValue[count];
            for (int index = 0; index < count; ++index)
            {
                BDE.bcemAggregate metadataSelection = aggregate[index];
                MetaDataNameValue metaDataNameValue = new MetaDataNameValue();
                if (!metadataSelection.field("name").isNull)
                {
                    BDE.bcemAggregate nameAggregate = metadataSelection.field("name");
                    metaDataNameValue.name = nameAggregate.asString();
                }

                if (!metadataSelection.field("value").isNull)
                {
                    BDE.bcemAggregate valueAggregate = metadataSelection.field("value");
                    metaDataNameValue.value = new MetaDataValueType();

                    // The value is a choice. The first non-null kind in the order checked below
                    // sets ItemElementName and Item; when none matches, value exists with Item
                    // null.
                    if (!valueAggregate.field("theNull").isNull)
                    {
                        BDE.bcemAggregate theNullAggregate = valueAggregate.field("theNull");
                        metaDataNameValue.value.ItemElementName = ItemChoiceType.theNull;
                        // theNull is stored as the int that asInt returns.
                        metaDataNameValue.value.Item = theNullAggregate.asInt();
                    }
                    else if (!valueAggregate.field("theBool").isNull)
                    {
                        BDE.bcemAggregate theBoolAggregate = valueAggregate.field("theBool");
                        metaDataNameValue.value.ItemElementName = ItemChoiceType.theBool;
                        metaDataNameValue.value.Item = theBoolAggregate.asBool();
                    }
                    else if (!valueAggregate.field("theInt").isNull)
                    {
                        BDE.bcemAggregate theIntAggregate = valueAggregate.field("theInt");
                        metaDataNameValue.value.ItemElementName = ItemChoiceType.theInt;
                        metaDataNameValue.value.Item = theIntAggregate.asInt();
                    }
                    else if (!valueAggregate.field("theString").isNull)
                    {
                        BDE.bcemAggregate theStringAggregate = valueAggregate.field("theString");
                        metaDataNameValue.value.ItemElementName = ItemChoiceType.theString;
                        metaDataNameValue.value.Item = theStringAggregate.asString();
                    }
                    else if (!valueAggregate.field("theDouble").isNull)
                    {
                        BDE.bcemAggregate theDoubleAggregate = valueAggregate.field("theDouble");
                        metaDataNameValue.value.ItemElementName = ItemChoiceType.theDouble;
                        metaDataNameValue.value.Item = theDoubleAggregate.asDouble();

                    }
                    else if (!valueAggregate.field("theTime").isNull)
                    {
                        BDE.bcemAggregate theTimeAggregate = valueAggregate.field("theTime");
                        metaDataNameValue.value.ItemElementName = ItemChoiceType.theTime;
                        // theTime, theDate and theDatetime all become DateTime through asDateTime.
                        // Only ItemElementName tells them apart.
                        metaDataNameValue.value.Item = theTimeAggregate.asDateTime();
                    }
                    else if (!valueAggregate.field("theDate").isNull)
                    {
                        BDE.bcemAggregate theDateAggregate = valueAggregate.field("theDate");
                        metaDataNameValue.value.ItemElementName = ItemChoiceType.theDate;
                        metaDataNameValue.value.Item = theDateAggregate.asDateTime();
                    }
                    else if (!valueAggregate.field("theDatetime").isNull)
                    {
                        BDE.bcemAggregate theDateTimeAggregate = valueAggregate.field("theDatetime");
                        metaDataNameValue.value.ItemElementName = ItemChoiceType.theDatetime;
                        metaDataNameValue.value.Item = theDateTimeAggregate.asDateTime();
                    }
                    else if (!valueAggregate.field("theAggregate").isNull)
                    {
                        // A nested aggregate keeps its pairs under "elements" and is decoded by
                        // recursion, so Item becomes a MetaDataNameValue[] (or null when elements
                        // is null).
                        BDE.bcemAggregate theAggregateVal = valueAggregate.field("theAggregate").field("elements");
                        metaDataNameValue.value.ItemElementName = ItemChoiceType.theAggregate;
                        
                        metaDataNameValue.value.Item = DecodeDocumentMetadata(theAggregateVal);
                    }
                    else if (!valueAggregate.field("theIntArray").isNull)
                    {
                        BDE.bcemAggregate theIntArray = valueAggregate.field("theIntArray");
                        metaDataNameValue.value.ItemElementName = ItemChoiceType.theIntArray;

                        // In each array kind, every element wraps its single value in an
                        // "elements" field. A null element leaves that slot at its default: [5,
                        // null, 7] gives {5, 0, 7}.
                        int arraySize = theIntArray.length;
                        MetaDataIntArray data = new MetaDataIntArray();
                        int[] intArray = new int[arraySize];
                        for (int i = 0; i < arraySize; ++i)
                        {
                            if (!theIntArray[i].field("elements").isNull)
                            {
                                BDE.bcemAggregate theIntElement = theIntArray[i].field("elements");
                                intArray[i] = theIntElement.asInt();
                            }
                        }
                        data.elements = intArray;

                        metaDataNameValue.value.Item = data;
                    }
                    else if (!valueAggregate.field("theStringArray").isNull)
                    {
                        BDE.bcemAggregate theStringArray = valueAggregate.field("theStringArray");
                        metaDataNameValue.value.ItemElementName = ItemChoiceType.theStringArray;

                        int arraySize = theStringArray.length;
                        MetaDataStringArray data = new MetaDataStringArray();
                        string[] stringArray = new string[arraySize];
                        for (int i = 0; i < arraySize; ++i)
                        {
                            // A null element here leaves a null string at that index.
                            if (!theStringArray[i].field("elements").isNull)
                            {
                                BDE.bcemAggregate theStringElement = theStringArray[i].field("elements");
                                stringArray[i] = theStringElement.asString();
                            }
                        }
                        data.elements = stringArray;
                        metaDataNameValue.value.Item = data;
                    }
                    else if (!valueAggregate.field("theDoubleArray").isNull)
                    {
                        BDE.bcemAggregate theDoubleArray = valueAggregate.field("theDoubleArray");
                        metaDataNameValue.value.ItemElementName = ItemChoiceType.theDoubleArray;

                        int arraySize = theDoubleArray.length;
                        MetaDataDoubleArray data = new MetaDataDoubleArray();
                        double[] doubleArray = new double[arraySize];
                        for (int i = 0; i < arraySize; ++i)
                        {
                            // A null element here leaves 0.0 at that index.
                            if (!theDoubleArray[i].field("elements").isNull)
                            {
                                BDE.bcemAggregate theDoubleElement = theDoubleArray[i].field("elements");
                                doubleArray[i] = theDoubleElement.asDouble();
                            }
                        }
                        data.elements = doubleArray;
                        metaDataNameValue.value.Item = data;
                    }
                }
                // Every index gets a pair, even one whose name and value were both absent.
                metadata[index] = metaDataNameValue;
            }
            return metadata;
        }

        /// <summary>
        /// Get compiled schema
        /// </summary>
        public static BDE.bdemSchema GetSchema()
        {
            try
            {          
                // The XSD is read from a manifest resource of the executing assembly.
                // GetManifestResourceStream returns null for an unknown name, and the Length
                // access that follows then throws into the catch below.
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                byte[] bytesInStream;
                using (Stream stream = currentAssembly.GetManifestResourceStream("Bloomberg.GtkDocumentReader.Schema.gtk-document-1-0.xsd"))
                {
                    bytesInStream = new byte[stream.Length];
                    // The whole resource is read with a single Read call, sized by stream.Length.
                    stream.Read(bytesInStream, 0, (int)stream.Length);
                }
                // The resource bytes are taken as UTF-8 text.
                string schemaText = Encoding.UTF8.GetString(bytesInStream);

                // When the single-quoted UTF-8 XML declaration is found, everything up to and
                // including it is dropped. For example, a declaration followed by a newline and
                // the schema root leaves the newline and the schema root.
                if (schemaText.IndexOf("<?xml version='1.0' encoding='UTF-8'?>") >= 0)
                {
                    schemaText = schemaText.Substring(schemaText.IndexOf("<?xml version='1.0' encoding='UTF-8'?>") + "<?xml version='1.0' encoding='UTF-8'?>".Length);
                }

                // The schema text, with any declaration removed, is parsed into the BDE schema
                // object.
                return new BDE.bdemSchema(schemaText);
            }
            catch
            {
                // Any failure is traced under the "ERROR" category and returns null, so callers
                // get null instead of an exception.
                Trace.WriteLine(@"Error while getting schema: Bloomberg.GtkDocumentReader.Schema.gtk-document-1-0.xsd", "ERROR");
                return null;
            }
        }

        public static byte[] ConvertXmlEncodedToBer(byte[] data)
        {
            // The input bytes are decoded as UTF-8 and parsed as a whole XML document.
            XmlDocument doc = new XmlDocument();
            // With no resolver, the parser does not fetch external resources such as DTDs or
            // entities named in the input.
            doc.XmlResolver = null;
            doc.LoadXml(new string(Encoding.UTF8.GetChars(data)));
            // "//Request" matches the first Request element in no namespace anywhere in the
            // document. When there is none, the method returns null and encodes nothing.
            XmlNode node = doc.SelectSingleNode("//Request");
            if (node == null) return null;

            // The XSD has no namespace (it's just for local validation), but for
            // BDE to decode it correctly it needs to have a namespace
            var adjustedXml = node.OuterXml.Replace(@"<Request", "<Request xmlns='urn:x-bloomberg-com:gtkdocument'");

            // Builds a fresh schema through GetSchema rather than using the cached _schema. The
            // "Request" top type matches DecodeBer, so the output can go straight to it.
            BDE.bcemAggregate aggregate = new BDE.bcemAggregate(GetSchema(), "Request");
            aggregate.XmlDecode(adjustedXml);
            // The result is BER bytes for the whole Request aggregate, the same form DecodeBer
            // reads.
            return aggregate.BerEncode();
        }
    }
}
