/*
 * Checks the document decoders end to end. Each test builds its input in one of two ways: request
 * XML that GtkDocumentBerDecoder turns into BER itself, or XML that a bcemAggregate over the
 * decoder's schema encodes to BER. It then inspects the typed objects DecodeBer returns. The
 * helpers chain these steps, so a test states only its XML and the values it expects. The tests
 * cover the full request shape, the BodyAgg override, the news and headline decoders, unknown enum
 * values, null array slots, and how missing parts differ from empty ones.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using BloombergLP.BDE;
using GtkDocumentSchema;
using Talrotro.GtkDocumentReader.Schema;
using Xunit;

namespace GtkDocumentReader.Tests
{
    public class DecoderTests
    {
        /// <summary>
        /// Goes through the decoder's own XML-to-BER conversion, so a result depends on both that
        /// conversion and DecodeBer.
        /// </summary>
        static Properties FromXml(string request)
        {
            return GtkDocumentBerDecoder.DecodeBer(GtkDocumentBerDecoder.ConvertXmlEncodedToBer(Encoding.UTF8.GetBytes(request)));
        }

        /// <summary>
        /// Builds BER apart from the decoder under test: the aggregate reads the XML as the named
        /// complexType of the given schema and then encodes it.
        /// </summary>
        static byte[] Ber(bdemSchema schema, string type, string xml)
        {
            bcemAggregate aggregate = new bcemAggregate(schema, type);
            aggregate.XmlDecode(xml);
            return aggregate.BerEncode();
        }

        /// <summary>
        /// Always encodes against the Request type of the decoder's own schema, so the BER has the
        /// layout DecodeBer reads.
        /// </summary>
        static Properties FromBer(string request)
        {
            return GtkDocumentBerDecoder.DecodeBer(Ber(GtkDocumentBerDecoder.GetSchema(), "Request", request));
        }

        /// <summary>
        /// Wraps one MetaDataValueType fragment in the smallest request that reaches it and returns
        /// the first Metadata value, so array tests need state only the choice elements.
        /// </summary>
        static MetaDataValueType Value(string value)
        {
            return FromBer("<Request><Document><Metadata><value>" + value + "</value></Metadata></Document></Request>").Document.Metadata[0].value;
        }

        [Fact]
        public void XmlRequestIsDecodedWithItsDocumentAndViewOptions()
        {
            // One request that touches every content kind and view option; the assertions below
            // are tied to this text, so editing it means changing them too.
            Properties p = FromXml(@"<?xml version='1.0' encoding='UTF-8'?><Request><Document><Type>Story</Type>
<Metadata><name>count</name><value><theInt>3</theInt></value></Metadata>
<Metadata><name>when</name><value><theDatetime>2024-03-01T10:00:00Z</theDatetime></value></Metadata>
<Metadata><name>nested</name><value><theAggregate><elements><name>x</name><value><theDouble>2.5</theDouble></value></elements></theAggregate></value></Metadata>
<MetadataAgg>AQID</MetadataAgg>
<Body><Section><Header><Title>Intro</Title></Header>
<Content><MLLParagraph>mll</MLLParagraph></Content>
<Content><PREParagraph>pre</PREParagraph></Content>
<Content><Table><AsString>a|b</AsString></Table></Content>
<Content><Table><AsCells><ColumnWidths>10</ColumnWidths><ColumnWidths>20</ColumnWidths><Rows><IsHeaderRow>true</IsHeaderRow>
  <Cells><ColumnSpan>2</ColumnSpan><Content><MLLParagraph>cell</MLLParagraph></Content></Cells></Rows>
  <Rows><Cells><Content><MLLParagraph>plain</MLLParagraph></Content></Cells></Rows></AsCells></Table></Content>
<Content><MLLExParagraph><Content>ex</Content><EmbeddedObject><Obj><Picture><Bbid>7</Bbid><Caption>pic</Caption></Picture></Obj>
  <HAlignment>Right</HAlignment><WithBorder>false</WithBorder></EmbeddedObject></MLLExParagraph></Content>
<Content><List><Type>bullet</Type><Items><MLLParagraph>i1</MLLParagraph></Items><ListItems><Items><PREParagraph>li</PREParagraph></Items></ListItems></List></Content>
<Content><EmbeddedObject><Obj><Video><Bbid>8</Bbid><PreviewBbid>9</PreviewBbid><Tooltip>tip</Tooltip></Video></Obj><HAlignment>Center</HAlignment></EmbeddedObject></Content>
</Section></Body></Document>
<ColumnMode>MULTIPLE</ColumnMode><Style>dark</Style><TextSize>LARGE</TextSize><SearchStr>find</SearchStr><SearchReq>SEARCH_NEXT</SearchReq>
<NavigateTag><TagName>h1</TagName><Direction>SEARCH_PREV</Direction></NavigateTag><Scale>false</Scale></Request>");

            Document d = p.Document;
            Assert.Equal("Story", d.Type);
            // MetadataAgg travels as base64 text in the XML and arrives as the raw bytes listed
            // here.
            Assert.Equal(new byte[] { 1, 2, 3 }, d.MetadataAgg);
            Assert.Equal(3, d.Metadata.Length);
            Assert.Equal("count", d.Metadata[0].name);
            // Item holds the boxed value of whichever choice was present; ItemElementName, checked
            // for the aggregate below, tells which choice that was.
            Assert.Equal(3, d.Metadata[0].value.Item);
            Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc), d.Metadata[1].value.Item);
            Assert.Equal(ItemChoiceType.theAggregate, d.Metadata[2].value.ItemElementName);
            // A nested aggregate decodes to an array of name-value pairs, so its inner double is
            // reached through element 0.
            Assert.Equal(2.5, ((MetaDataNameValue[])d.Metadata[2].value.Item)[0].value.Item);

            Section section = Assert.Single(d.Body);
            Assert.Equal("Intro", section.Header.Title);
            SectionContent[] c = section.Content;
            // One entry per Content element in the request, kept in document order.
            Assert.Equal(7, c.Length);
            Assert.Equal(ItemChoiceType1.MLLParagraph, c[0].ItemElementName);
            Assert.Equal("mll", c[0].Item);
            Assert.Equal(ItemChoiceType1.PREParagraph, c[1].ItemElementName);
            Assert.Equal("pre", c[1].Item);
            // A Table holding AsString keeps the raw text in Item; one holding AsCells yields a
            // TableDefinition instead, as the next item shows.
            Assert.Equal("a|b", ((Table)c[2].Item).Item);

            TableDefinition table = (TableDefinition)c[3].Item;
            // Style was absent from the request but decodes to an empty string rather than null.
            Assert.Equal("", table.Style);
            Assert.Equal(new[] { 10, 20 }, table.ColumnWidths);
            TableRow row = table.Rows[0];
            Assert.True(row.IsHeaderRow);
            Assert.Equal(2, row.Cells[0].ColumnSpan);
            Assert.Equal("cell", row.Cells[0].Content.Item);
            // The second row gave neither IsHeaderRow nor ColumnSpan, so these show the decoded
            // defaults: false and a span of 1.
            Assert.False(table.Rows[1].IsHeaderRow);
            Assert.Equal(1, table.Rows[1].Cells[0].ColumnSpan);

            MLLExParagraph ex = (MLLExParagraph)c[4].Item;
            Assert.Equal("ex", ex.Content);
            EmbeddedObject picture = Assert.Single(ex.EmbeddedObject);
            Assert.Equal(Alignment.Right, picture.HAlignment);
            Assert.False(picture.WithBorder);
            ObjPicture pic = (ObjPicture)picture.Obj.Item;
            Assert.Equal(7, pic.Bbid);
            Assert.Equal("pic", pic.Caption);
            // Tooltip was absent for the picture and comes back empty, while WithBorder above was
            // given as false explicitly.
            Assert.Equal("", pic.Tooltip);

            List list = (List)c[5].Item;
            Assert.Equal("bullet", list.Type);
            Assert.Equal("i1", list.Items[0].Item);
            // ListItems is jagged: each ListItems element becomes an inner array of its own Items.
            Assert.Equal("li", list.ListItems[0][0].Item);
            // The test fails if XmlSerializer cannot handle the decoded List, including its jagged
            // ListItems.
            new XmlSerializer(typeof(List)).Serialize(new StringWriter(), list);

            EmbeddedObject video = (EmbeddedObject)c[6].Item;
            Assert.Equal(Alignment.Center, video.HAlignment);
            // This object gave no WithBorder, so true is the decoded default, unlike the explicit
            // false on the picture.
            Assert.True(video.WithBorder);
            ObjVideo vid = (ObjVideo)video.Obj.Item;
            Assert.Equal(8, vid.Bbid);
            Assert.Equal(9, vid.PreviewBbid);
            Assert.Equal("tip", vid.Tooltip);

            // Each view option that is present sets its Specified flag along with its value.
            Assert.True(p.ColumnModeSpecified);
            Assert.Equal(ColumnMode.MULTIPLE, p.ColumnMode);
            Assert.Equal("dark", p.Style);
            Assert.Equal(TextSize.LARGE, p.TextSize);
            Assert.Equal("find", p.SearchStr);
            Assert.Equal(SearchActionType.SEARCH_NEXT, p.SearchReq);
            Assert.Equal("h1", p.NavigateTag.TagName);
            Assert.Equal(SearchActionType.SEARCH_PREV, p.NavigateTag.Direction);
            Assert.True(p.ScaleSpecified);
            Assert.False(p.Scale);
        }

        [Fact]
        public void BodyAggIsDecodedAsABodyAndWinsOverTheInlineBody()
        {
            byte[] body = Ber(GtkDocumentBerDecoder.GetSchema(), "Body", "<Body><Section><Content><MLLParagraph>from agg</MLLParagraph></Content></Section></Body>");
            // The inline Body has two empty sections, and BodyAgg holds a separately encoded Body
            // with one section. A single section in the result shows that the aggregate replaces
            // the inline body instead of adding to it.
            Properties p = FromBer("<Request><Document><Body><Section/><Section/></Body><BodyAgg>" + Convert.ToBase64String(body) + "</BodyAgg></Document></Request>");

            // The raw BodyAgg bytes are still kept after being decoded into Body.
            Assert.Equal(body, p.Document.BodyAgg);
            Assert.Equal("from agg", Assert.Single(Assert.Single(p.Document.Body).Content).Item);
        }

        [Fact]
        public void NewsAndHeadlineMetadataAreDecoded()
        {
            // NewsDocBerDecoder decodes a bare Metadata record, not a Request, so the BER is built
            // for the Metadata type of its own schema.
            NewsDocSchema.Metadata m = NewsDocBerDecoder.DecodeBer(Ber(NewsDocBerDecoder.GetSchema(), "Metadata",
                "<Metadata><Headline>H</Headline><By>A</By><By>B</By><Timestamp>2024-03-01T10:00:00Z</Timestamp>" +
                "<EmbeddedMultimedia><Picture><Id>1</Id><Caption>c</Caption><LinkUri>u</LinkUri></Picture></EmbeddedMultimedia>" +
                "<Language>fr</Language><WireMnemonic>W</WireMnemonic><BnExclusive>true</BnExclusive><InfoLine>I</InfoLine>" +
                "<ExclAnnotation>E</ExclAnnotation><ColumnMode>SCROLLING</ColumnMode><Suid>S</Suid><TimeZone>4</TimeZone></Metadata>"));

            Assert.Equal("H", m.Headline);
            Assert.Equal(new[] { "A", "B" }, m.By);
            Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc), m.Timestamp);
            NewsDocSchema.Picture picture = (NewsDocSchema.Picture)Assert.Single(m.EmbeddedMultimedia).Item;
            Assert.Equal(1, picture.Id);
            Assert.Equal("c", picture.Caption);
            Assert.Equal("u", picture.LinkUri);
            // The language text maps to the DocumentLang member of the same name.
            Assert.Equal(NewsDocSchema.DocumentLang.fr, m.Language);
            Assert.Equal("W", m.WireMnemonic);
            Assert.True(m.BnExclusive);
            Assert.Equal("I", m.InfoLine);
            Assert.Equal("E", m.ExclAnnotation);
            Assert.True(m.ColumnModeSpecified);
            Assert.Equal(NewsDocSchema.ColumnMode.SCROLLING, m.ColumnMode);
            Assert.Equal("S", m.Suid);
            Assert.True(m.TimeZoneSpecified);
            Assert.Equal(4, m.TimeZone);

            // For HlDocBerDecoder only the headline is checked.
            Assert.Equal("HL", HlDocBerDecoder.DecodeBer(Ber(HlDocBerDecoder.GetSchema(), "Metadata", "<Metadata><Headline>HL</Headline></Metadata>")).Headline);
        }

        [Fact]
        public void UnknownViewOptionsAreFlaggedAndKeepTheirDefaults()
        {
            // All three values lie outside their enums.
            Properties p = FromXml("<Request><ColumnMode>WIDE</ColumnMode><TextSize>HUGE</TextSize><SearchReq>SEARCH_ALL</SearchReq></Request>");

            // Unknown values still set Specified but leave the field at the enum default, so
            // Specified only means the element was present.
            Assert.True(p.ColumnModeSpecified);
            Assert.Equal(default(ColumnMode), p.ColumnMode);
            Assert.True(p.TextSizeSpecified);
            Assert.Equal(default(TextSize), p.TextSize);
            Assert.True(p.SearchReqSpecified);
            Assert.Equal(default(SearchActionType), p.SearchReq);
            // Scale was absent, so its flag stays false.
            Assert.False(p.ScaleSpecified);
        }

        [Fact]
        public void NullArrayElementsKeepTheirPlace()
        {
            // Three theIntArray elements with the middle one empty: that slot still exists and
            // holds 0, so 5 and 7 stay at indexes 0 and 2.
            MetaDataValueType ints = Value("<theIntArray><elements>5</elements></theIntArray><theIntArray/><theIntArray><elements>7</elements></theIntArray>");
            Assert.Equal(new[] { 5, 0, 7 }, ((MetaDataIntArray)ints.Item).elements);

            MetaDataValueType strings = Value("<theStringArray/><theStringArray><elements>b</elements></theStringArray>");
            // For strings the empty slot holds null instead of a default value.
            Assert.Equal(new[] { null, "b" }, ((MetaDataStringArray)strings.Item).elements);
        }

        [Fact]
        public void MissingPartsGiveNullAndEmptyOnesGiveEmptyArrays()
        {
            // An absent Body decodes to null, but an empty Body element decodes to an empty array.
            Assert.Null(FromXml("<Request><Document/></Request>").Document.Body);
            Assert.Empty(FromXml("<Request><Document><Body/></Document></Request>").Document.Body);
            // An absent Document is null too, and a root other than Request makes the conversion
            // itself return null.
            Assert.Null(FromXml("<Request/>").Document);
            Assert.Null(GtkDocumentBerDecoder.ConvertXmlEncodedToBer(Encoding.UTF8.GetBytes("<Response><Document/></Response>")));
        }

        [Fact]
        public void NewsMultimediaWithPictureAndVideoKeepsTheVideo()
        {
            // The choice is given both Picture and Video, and decodes to a single item that is the
            // Video.
            NewsDocSchema.Metadata m = NewsDocBerDecoder.DecodeBer(Ber(NewsDocBerDecoder.GetSchema(), "Metadata",
                "<Metadata><EmbeddedMultimedia><Picture><Id>1</Id></Picture><Video><Id>2</Id><PreviewPicture>3</PreviewPicture></Video></EmbeddedMultimedia></Metadata>"));

            NewsDocSchema.Video video = Assert.IsType<NewsDocSchema.Video>(Assert.Single(m.EmbeddedMultimedia).Item);
            Assert.Equal(2, video.Id);
            Assert.Equal(3, video.PreviewPicture);
        }
    }
}
