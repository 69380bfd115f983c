/*
 * Turns a small XML-like markup string into WPF flow-document blocks: paragraphs of styled runs,
 * hyperlinks, inline images, line breaks and nested bullet or numbered lists. The constructor
 * stores the text after PreprocessText, and Parse then streams it with an XmlTextReader in
 * fragment mode. During that one pass Parse keeps three pieces of state: a stack of open
 * List/ListItem blocks, a stack of the inline collections that text goes into (a paragraph's, then
 * above it an open hyperlink's), and a nesting count per formatting context. Paragraphs are
 * created lazily when inline content first arrives. The TagAllow flags are all true by default and
 * must be set before Parse; the content of a disabled tag is parsed as if the tag were absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;

namespace Talrotro.GtkDocumentReader
{
    class GenericTextParser
    {
        /// <summary>
        /// Replaced by its preprocessed form in the constructor, so Parse always reads preprocessed
        /// text.
        /// </summary>
        private readonly string _text;
        private readonly DocumentStyle _style;
        /// <summary>
        /// Supplies the search string to highlight and receives, through AddTag, the runs created
        /// for &lt;tag&gt; elements and for search matches.
        /// </summary>
        private readonly TagUtil _searchHelper;

        /// <summary>
        /// Each TagAllow flag switches one tag off when false; Parse reads them on every start and
        /// end tag, so they must be set before Parse or AddToBlock runs and left unchanged during
        /// it.
        /// </summary>
        public bool TagAllowLink { get; set; }
        public bool TagAllowSearchResult { get; set; }
        public bool TagAllowNewLine { get; set; }
        public bool TagAllowBulletList { get; set; }
        public bool TagAllowTag { get; set; }
        public bool TagAllowBold { get; set; }
        public bool TagAllowUnderline { get; set; }
        public bool TagAllowStrikeThrough { get; set; }
        public bool TagAllowItalic { get; set; }
        public bool TagAllowInlineImg { get; set; }

        public GenericTextParser(string text, DocumentStyle style, TagUtil searchHelper)
        {
            _text = text;
            _style = style;
            _searchHelper = searchHelper;
            TagAllowLink = true;
            TagAllowNewLine = true;
            TagAllowSearchResult = true;
            TagAllowBulletList = true;
            TagAllowTag = true;
            TagAllowBold = true;
            TagAllowUnderline = true;
            TagAllowStrikeThrough = true;
            TagAllowItalic = true;
            TagAllowInlineImg = true;
            // Preprocessing happens once here and does not depend on the flags set above.
            _text = PreprocessText(_text);
        }

        /// <summary>
        /// Throws on null text, and the constructor passes its argument straight through.
        /// </summary>
        public static string PreprocessText(string text)
        {
            // This is the six-character literal text backslash-u-0010, not a control character; it
            // becomes a <br/> element so Parse turns it into a LineBreak.
            text = text.Replace("\\u0010", "<br/>");
            // drop unicode line and paragraph separators
            text = text.Replace(char.ConvertFromUtf32(8232), "");
            text = text.Replace(char.ConvertFromUtf32(8233), "");
            return text;
        }

        /// <summary>
        /// Builds an empty List styled style_bulletlist for &lt;ul&gt; (numbered false) or
        /// &lt;ol&gt; (numbered true). A missing or empty type attribute keeps the starting marker:
        /// Decimal for &lt;ol&gt;, the List or style default for &lt;ul&gt;. An unknown type is
        /// traced as a warning and also keeps that marker.
        /// </summary>
        private List CreateBulletList(XmlTextReader reader, bool numbered)
        {
            List list = new List() { Style = _style.GetStyle("style_bulletlist") };
            if (numbered)
                list.MarkerStyle = TextMarkerStyle.Decimal;

            string type = reader.GetAttribute("type");
            if (string.IsNullOrEmpty(type))
                return list;

            if (!numbered)
            {
                switch (type)
                {
                    case "box":
                        list.MarkerStyle = TextMarkerStyle.Box;
                        break;
                    case "circle":
                        list.MarkerStyle = TextMarkerStyle.Circle;
                        break;
                    case "disc":
                        list.MarkerStyle = TextMarkerStyle.Disc;
                        break;
                    case "square":
                        list.MarkerStyle = TextMarkerStyle.Square;
                        break;
                    default:
                        System.Diagnostics.Trace.WriteLine("Invalid <ul> type '" + type + "'", "WARN");
                        break;
                }
            }
            else
            {
                switch (type)
                {
                    case "decimal":
                        list.MarkerStyle = TextMarkerStyle.Decimal;
                        break;
                    case "lower_latin":
                        list.MarkerStyle = TextMarkerStyle.LowerLatin;
                        break;
                    case "lower_roman":
                        list.MarkerStyle = TextMarkerStyle.LowerRoman;
                        break;
                    case "upper_latin":
                        list.MarkerStyle = TextMarkerStyle.UpperLatin;
                        break;
                    case "upper_roman":
                        list.MarkerStyle = TextMarkerStyle.UpperRoman;
                        break;
                    default:
                        System.Diagnostics.Trace.WriteLine("Invalid <ol> type '" + type + "'", "WARN");
                        break;
                }
            }

            // Checked after the switch so "none" clears the marker for both <ul> and <ol>.
            if (type == "none")
                list.MarkerStyle = TextMarkerStyle.None;

            return list;
        }

        /// <summary>
        /// Ignores its reader, which is why the &lt;ul&gt;-inside-&lt;ul&gt; path can call it with
        /// null.
        /// </summary>
        private ListItem CreateBulletListItem(XmlTextReader reader)
        {
            return new ListItem();
        }

        /// <summary>
        /// Returns null only when href is missing or empty and the link is sensitive; the caller
        /// then skips the tag without opening an &lt;a&gt; context.
        /// </summary>
        private Hyperlink CreateLink(XmlTextReader reader)
        {
            string href = reader.GetAttribute("href");
            string tooltip = reader.GetAttribute("tooltip");
            // A link is sensitive unless the sensitive attribute is present with a value other
            // than "true"; for example, both "false" and "no" make it insensitive.
            bool sensitive = string.IsNullOrEmpty(reader.GetAttribute("sensitive")) || reader.GetAttribute("sensitive") == "true";
            // An insensitive link always gets this placeholder, even with no href, so it still
            // renders with the insensitive style and the No cursor.
            if (!sensitive)
                href = "internal:insensitive";

            if (string.IsNullOrEmpty(href))
            {
                System.Diagnostics.Trace.WriteLine("Empty uri in href tag", "WARN");
                return null;
            }

            if (href.StartsWith("www."))
                href = "http://" + href;

            Hyperlink link;
            // new Uri throws for relative or malformed hrefs. The catch then builds a link to
            // internal:error with the normal link style, no Click handler and the default cursor,
            // so the text inside the link still shows.
            try
            {
                link = new Hyperlink()
                           {
                               ToolTip = string.IsNullOrEmpty(tooltip) ? null : tooltip,
                               NavigateUri = new Uri(href),
                               Style = _style.GetStyle(sensitive ? "style_link" : "style_link_insensitive"),
                               Cursor = sensitive ? Cursors.Hand : Cursors.No
                           };
                // Only links built in this branch are routed to
                // GtkDocumentReaderControl.OnLinkClicked.
                link.Click += new RoutedEventHandler(GtkDocumentReaderControl.OnLinkClicked);
            }
            catch (Exception)
            {
                System.Diagnostics.Trace.WriteLine("Invalid link " + href, "ERROR");
                link = new Hyperlink()
                           {
                               ToolTip = string.IsNullOrEmpty(tooltip) ? null : tooltip,
                               NavigateUri = new Uri("internal:error"),
                               Style = _style.GetStyle("style_link")
                           };
            }
            return link;
        }

        /// <summary>
        /// Returns null when bbid is missing or empty, and the caller then skips the element. A
        /// non-numeric bbid makes int.Parse throw, which aborts the whole Parse.
        /// </summary>
        private InlineUIContainer CreateInlineImg(XmlTextReader reader)
        {
            if (string.IsNullOrEmpty(reader.GetAttribute("bbid")))
            {
                System.Diagnostics.Trace.WriteLine("Empty bbid in img tag", "WARN");
                return null;
            }

            int bbid = int.Parse(reader.GetAttribute("bbid"));
            string uri = reader.GetAttribute("uri");
            string tooltip = reader.GetAttribute("tooltip");

            // The image box is hosted in an InlineUIContainer so it can sit among runs in a
            // paragraph or link; IsIconMode is set before SetPicture is called.
            InlineUIContainer container = new InlineUIContainer();
            EmbeddedAttachment embeddedAttachment = new EmbeddedAttachment()
                                                        {
                                                            Caption = "",
                                                            BbPicId = bbid,
                                                            LinkUri = uri,
                                                            Tooltip = tooltip,
                                                            ImgPath = bbid == -99 ? "P:/testuser/burger-yahoo.jpg" : "",
                                                            IsVideo = false,
                                                            WithBorder = false
                                                        };
            ImageBoxControl imgBoxControl = new ImageBoxControl() { IsIconMode = true, Style = _style.GetStyle("style_picture_box") };
            imgBoxControl.SetPicture(embeddedAttachment);
            container.Child = imgBoxControl;
            return container;
        }

        /// <summary>
        /// Parse runs to completion before anything is added, so when it throws the target
        /// collection is left unchanged. The returned list holds the same block objects now in the
        /// collection, which lets callers reach the first paragraph or list.
        /// </summary>
        public List<Block> AddToBlock(BlockCollection block, string paragraphStyle)
        {
            List<Block> rootBlocks = Parse(paragraphStyle);
            foreach (Block rootBlock in rootBlocks)
            {
                block.Add(rootBlock);
            }
            return rootBlocks;
        }

        /// <summary>
        /// Returns the inline collection that is receiving content, creating a paragraph first when
        /// none is open. At top level the new paragraph uses contentStyle and becomes a root block;
        /// inside a list item it uses style_bulletlistitem_content and goes into that item. When a
        /// List is on top, for example text directly between &lt;ul&gt; and &lt;li&gt;, it throws.
        /// </summary>
        private InlineCollection EnsureParagraphExist(List<Block> rootBlocks, Stack parentBlock, Stack<InlineCollection> parentContainer, string contentStyle)
        {
            if (parentContainer.Count == 0)
            {
                Paragraph paragraph = new Paragraph() { Style = _style.GetStyle(contentStyle) };
                parentContainer.Push(paragraph.Inlines);
                if (parentBlock.Count == 0)
                {
                    rootBlocks.Add(paragraph);
                }
                else if (parentBlock.Peek() is ListItem)
                {
                    paragraph.Style = _style.GetStyle("style_bulletlistitem_content");
                    ((ListItem)parentBlock.Peek()).Blocks.Add(paragraph);
                }
                else
                {
                    throw new Exception("Can't add a paragraph to a non ListItem");
                }
            }
            return parentContainer.Peek();
        }

        /// <summary>
        /// Keeps a nesting count per context name, so repeated tags of the same kind nest:
        /// &lt;bold&gt;&lt;bold&gt;x&lt;/bold&gt;y&lt;/bold&gt; goes 1, 2, 1, and y is still bold.
        /// The key is removed at 0, so ContainsKey means at least one tag is open. Leaving a
        /// context that was never entered throws KeyNotFoundException.
        /// </summary>
        private void OnParseUpdateContext(bool enteringContext, string contextName, ref Dictionary<string, int> contexts)
        {
            if (enteringContext)
            {
                if (!contexts.ContainsKey(contextName))
                    contexts[contextName] = 1;
                else
                    contexts[contextName] = contexts[contextName] + 1;
                return;
            }

            if (contexts[contextName] == 1)
                contexts.Remove(contextName);
            else
                contexts[contextName] = contexts[contextName] - 1;
        }

        /// <summary>
        /// Parses _text in one forward pass and returns the top-level paragraphs and lists without
        /// attaching them anywhere. It throws on malformed XML, a nested &lt;a&gt;, an &lt;li&gt;
        /// outside a list, text directly under a list, or a non-numeric img bbid.
        /// </summary>
        public List<Block> Parse(string contentStyle)
        {
            List<Block> rootBlocks = new List<Block>();
            NameTable nameTable = new NameTable();
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(nameTable);
            XmlParserContext parserContext = new XmlParserContext(null, namespaceManager, null, XmlSpace.None);
            // Fragment mode with XmlNodeType.Element accepts several top-level elements and bare
            // text with no single root, e.g. "Hello <bold>you</bold>". DTDs are rejected and no
            // resolver is used.
            XmlTextReader reader = new XmlTextReader(_text, XmlNodeType.Element, parserContext);
            reader.DtdProcessing = DtdProcessing.Prohibit;
            reader.XmlResolver = null;

            // parentBlock only ever holds List and ListItem objects, with the innermost on top;
            // parentContainer holds the open inline targets, a paragraph's Inlines and above it
            // any open hyperlink's Inlines.
            Stack parentBlock = new Stack();
            Stack<InlineCollection> parentContainer = new Stack<InlineCollection>();
            Dictionary<string, int> contexts = new Dictionary<string, int>();

            while (reader.Read())
            {
                Run run;
                InlineCollection inlines;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // A self-closing tag has no end tag, so only the tags that open no context
                        // or stack entry are handled.
                        if (reader.IsEmptyElement && reader.Name != "br" && reader.Name != "tag" && reader.Name != "img")
                            break;
                        switch (reader.Name)
                        {
                            case "a":
                                if (!TagAllowLink)
                                    break;
                                // Links cannot nest; the link container on parentContainer is
                                // popped exactly once per </a>.
                                if (contexts.ContainsKey(reader.Name))
                                    throw new Exception("Found <a> inside a <a> context !");
                                Hyperlink link = CreateLink(reader);
                                if (link == null)
                                    break;
                                // The context is entered only for a non-null link, so the </a> of
                                // a skipped link finds no context and pops nothing.
                                OnParseUpdateContext(true, reader.Name, ref contexts);
                                inlines = EnsureParagraphExist(rootBlocks, parentBlock, parentContainer, contentStyle);
                                inlines.Add(link);
                                // Pushing the hyperlink's Inlines sends following text, breaks and
                                // images inside the link until </a> pops it.
                                parentContainer.Push(link.Inlines);
                                break;
                            case "br":
                                if (!TagAllowNewLine)
                                    break;
                                // Usually self-closing; the break goes into the open link or
                                // paragraph, opening a paragraph if none exists.
                                EnsureParagraphExist(rootBlocks, parentBlock, parentContainer, contentStyle);
                                parentContainer.Peek().Add(new LineBreak());
                                break;
                            // Formatting tags only change the context counts; the styling is
                            // applied when text runs are created.
                            case "searchresult":
                                if (TagAllowSearchResult)
                                    OnParseUpdateContext(true, reader.Name, ref contexts);
                                break;
                            case "bold":
                                if (TagAllowBold)
                                    OnParseUpdateContext(true, reader.Name, ref contexts);
                                break;
                            case "underline":
                                if (TagAllowUnderline)
                                    OnParseUpdateContext(true, reader.Name, ref contexts);
                                break;
                            case "strikethrough":
                                if (TagAllowStrikeThrough)
                                    OnParseUpdateContext(true, reader.Name, ref contexts);
                                break;
                            case "italic":
                                if (TagAllowItalic)
                                    OnParseUpdateContext(true, reader.Name, ref contexts);
                                break;
                            case "tag":
                                if (!TagAllowTag)
                                    break;
                                // A tag without a name adds nothing.
                                string tagName = reader.GetAttribute("name");
                                if (string.IsNullOrEmpty(tagName))
                                    break;
                                EnsureParagraphExist(rootBlocks, parentBlock, parentContainer, contentStyle);
                                // The empty run marks this position in the flow, and AddTag
                                // registers it with the search helper under the tag name.
                                run = new Run("");
                                parentContainer.Peek().Add(run);
                                _searchHelper.AddTag(run, tagName);
                                break;
                            case "ul":
                            case "ol":
                                if (!TagAllowBulletList)
                                    break;
                                List bulletList = CreateBulletList(reader, reader.Name == "ol");
                                // Dropping the open inline targets makes text after the list, or
                                // in its items, start a new paragraph instead of continuing the
                                // one before the list.
                                parentContainer.Clear();
                                if (parentBlock.Count == 0)
                                {
                                    rootBlocks.Add(bulletList);
                                }
                                else if (parentBlock.Peek() is List)
                                {
                                    List parentList = (List)parentBlock.Peek();
                                    // A <ul> placed directly inside a <ul> is attached to the last
                                    // item, and an empty item is created first when the list has
                                    // none.
                                    if (parentList.ListItems.Count == 0)
                                        parentList.ListItems.Add(CreateBulletListItem(null));
                                    parentList.ListItems.LastListItem.Blocks.Add(bulletList);
                                }
                                else if (parentBlock.Peek() is ListItem)
                                {
                                    ListItem parentItem = (ListItem)parentBlock.Peek();
                                    List ownerList = parentItem.List;
                                    // For an empty <li><ul> after another item, the current item
                                    // is dropped and the nested list is attached to the item
                                    // before it. The removed item stays on parentBlock so that the
                                    // later </li> still pops one entry. A first item, or one that
                                    // already holds text, keeps the nested list itself.
                                    if (parentItem.Blocks.Count == 0 && parentItem.PreviousListItem != null)
                                    {
                                        ownerList.ListItems.Remove(parentItem);
                                        ownerList.ListItems.LastListItem.Blocks.Add(bulletList);
                                    }
                                    else
                                        parentItem.Blocks.Add(bulletList);
                                }
                                else
                                {
                                    throw new Exception("Found <ul> not inside a <li> context !");
                                }
                                // Pushed so that <li> and nested lists attach to it; its end tag
                                // pops it.
                                parentBlock.Push(bulletList);
                                break;
                            case "li":
                                if (TagAllowBulletList)
                                {
                                    // An <li> must sit directly in a list. With bullet lists
                                    // disabled, the tag is ignored and its content flows into the
                                    // surrounding paragraphs.
                                    if (parentBlock.Count == 0 || !(parentBlock.Peek() is List))
                                        throw new Exception("Found <li> not inside a <ul> context !");
                                    List currentList = (List)parentBlock.Peek();
                                    ListItem listItem = CreateBulletListItem(reader);
                                    currentList.ListItems.Add(listItem);
                                    // The item stays on top until </li>, so its text goes into
                                    // paragraphs that EnsureParagraphExist creates inside it.
                                    parentBlock.Push(listItem);
                                }
                                break;
                            case "img":
                                if (!TagAllowInlineImg)
                                    break;
                                // Accepted self-closing; the image goes inline into the open link
                                // or paragraph.
                                InlineUIContainer imgContainer = CreateInlineImg(reader);
                                if (imgContainer == null)
                                    break;
                                inlines = EnsureParagraphExist(rootBlocks, parentBlock, parentContainer, contentStyle);
                                inlines.Add(imgContainer);
                                break;
                        }
                        break;

                    case XmlNodeType.Text:
                        {
                            inlines = EnsureParagraphExist(rootBlocks, parentBlock, parentContainer, contentStyle);
                            string text = reader.Value;
                            if (!string.IsNullOrEmpty(_searchHelper.SearchString))
                            {
                                // Splits the text around each case-insensitive match. Example:
                                // search "cat" and text "Concat cats": the first match at 3 gives
                                // "Con" plus a highlighted "cat" and leaves " cats"; the next
                                // match at 1 gives " " plus "cat" and leaves "s". These split runs
                                // get no bold, italic or decoration; only the run built from the
                                // remainder does.
                                while (text.ToLower().Contains(_searchHelper.SearchString.ToLower()))
                                {
                                    int found = text.ToLower().IndexOf(_searchHelper.SearchString.ToLower());
                                    run = new Run(text.Substring(0, found));
                                    inlines.Add(run);
                                    run = new Run(text.Substring(found, _searchHelper.SearchString.Length)) { Style = _style.GetStyle("style_highlight") };
                                    _searchHelper.AddTag(run, "__searchResults__");
                                    inlines.Add(run);
                                    // Each pass removes at least the search length from text,
                                    // because the search string is non-empty, so the loop ends.
                                    text = text.Substring(found + _searchHelper.SearchString.Length);
                                }
                            }

                            // The remainder is empty when the text ends with a match, and an empty
                            // run is still added.
                            run = new Run(text);
                            if (contexts.ContainsKey("bold"))
                                run.FontWeight = FontWeights.Bold;
                            if (contexts.ContainsKey("italic"))
                                run.FontStyle = FontStyles.Italic;
                            if (contexts.ContainsKey("strikethrough"))
                                run.TextDecorations = TextDecorations.Strikethrough;
                            // Underline would overwrite the strikethrough set just above, so when
                            // both contexts are open a collection holding both decorations is
                            // built.
                            if (contexts.ContainsKey("underline"))
                                run.TextDecorations = contexts.ContainsKey("strikethrough") ? new TextDecorationCollection(TextDecorations.Strikethrough) { TextDecorations.Underline } : TextDecorations.Underline;
                            inlines.Add(run);

                            // Inside <searchresult> the whole run is highlighted and registered
                            // like a search match; this style replaces any set earlier.
                            if (contexts.ContainsKey("searchresult"))
                            {
                                run.Style = _style.GetStyle("style_highlight");
                                _searchHelper.AddTag(run, "__searchResults__");
                            }
                            break;
                        }

                    case XmlNodeType.Whitespace:
                        // Whitespace is kept only when a container is already open. Indentation
                        // between <ul>, <li> and other block tags therefore never opens a
                        // paragraph, which would throw directly under a List.
                        if (parentContainer.Count != 0)
                        {
                            run = new Run(reader.Value);
                            parentContainer.Peek().Add(run);
                            if (contexts.ContainsKey("searchresult"))
                                run.Style = _style.GetStyle("style_highlight");
                        }
                        break;

                    case XmlNodeType.EndElement:
                        // Each end tag is acted on only under the same TagAllow flag as its start
                        // tag, so the counts and stacks stay balanced.
                        if (TagAllowLink && reader.Name == "a" && contexts.ContainsKey(reader.Name))
                        {
                            parentContainer.Pop();
                            OnParseUpdateContext(false, reader.Name, ref contexts);
                        }
                        else if (TagAllowSearchResult && reader.Name == "searchresult")
                            OnParseUpdateContext(false, reader.Name, ref contexts);
                        else if (TagAllowBold && reader.Name == "bold")
                            OnParseUpdateContext(false, reader.Name, ref contexts);
                        else if (TagAllowUnderline && reader.Name == "underline")
                            OnParseUpdateContext(false, reader.Name, ref contexts);
                        else if (TagAllowStrikeThrough && reader.Name == "strikethrough")
                            OnParseUpdateContext(false, reader.Name, ref contexts);
                        else if (TagAllowItalic && reader.Name == "italic")
                            OnParseUpdateContext(false, reader.Name, ref contexts);
                        else if (TagAllowBulletList && (reader.Name == "ul" || reader.Name == "ol" || reader.Name == "li"))
                        {
                            // Closing a list or item pops it and drops the open inline targets, so
                            // later text starts a fresh paragraph in whichever block is now on
                            // top.
                            parentBlock.Pop();
                            parentContainer.Clear();
                        }
                        break;
                }
            }
            // Empty or whitespace-only text yields an empty list.
            return rootBlocks;
        }
    }
}
