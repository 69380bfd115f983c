/*
 * Renders a GtkDocumentSchema.Document into a WPF FlowDocument through an ITransformer chosen for
 * each document, and shows it either paginated in flowDocPageViewer or as one continuous flow in
 * flowDocScrollViewer. OnPropertiesChange feeds style, column mode, text size, search string and
 * document into dependency properties and setters, which hand the heavy work to the dispatcher.
 * QueueGenerateDocument rebuilds the FlowDocument and picks a viewer, and QueueAdjustLayout
 * recomputes columns; each is guarded by a flag so a burst of requests does one pass. In paging
 * mode the column count comes from an estimated character width, and under AUTO the rendered
 * result decides between one and several columns. Page numbers are bound from the page viewer and
 * turned into header and page-label properties, while tag and search navigation goes through a
 * shared TagUtil.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using GtkDocumentSchema;
using List = System.Windows.Documents.List;
using Table = System.Windows.Documents.Table;
using TableRow = System.Windows.Documents.TableRow;
using TableCell = System.Windows.Documents.TableCell;

namespace Talrotro.GtkDocumentReader
{
    public partial class GtkDocumentReaderControl
    {
        /// <summary>
        /// The document last passed to SetDocument; while it is null, generation and queued layout
        /// do no work.
        /// </summary>
        GtkDocumentSchema.Document _document;
        /// <summary>
        /// Built for _document by Transformers.Create; it turns the document into a FlowDocument
        /// and a header, and supplies the style, the suggested column mode and the layout callback.
        /// </summary>
        ITransformer _transformer;
        /// <summary>
        /// Point offset added to the transformer's font sizes, from -4 (EXTRA_SMALL) to 6
        /// (EXTRA_EXTRA_LARGE); it also enters the character-width estimate used for columns.
        /// </summary>
        int _textSizeDelta;
        /// <summary>
        /// Column width from the last CalculateColumnWidth call, with gaps already taken out; it is
        /// passed to the transformer in OnLayoutChanged.
        /// </summary>
        double _columnWidth;

        /// <summary>
        /// Applies only the fields the caller set and leaves the rest as they are. The order
        /// matters: style, column mode, text size and search string are stored before SetDocument
        /// queues a rebuild, so that rebuild sees them, and the navigation requests are posted
        /// last.
        /// </summary>
        public void OnPropertiesChange(GtkDocumentSchema.Properties props)
        {
            if (props.ScaleSpecified)
            {
                Program.Wrapper.EnableScale(props.Scale);
            }
            if (props.Style != null)
            {
                DocumentStyle = props.Style;
            }
            if (props.ColumnModeSpecified)
            {
                this.ColumnMode = props.ColumnMode;
            }
            if (props.TextSizeSpecified)
            {
                SetTextSize(props.TextSize);
            }
            if (props.SearchStr != null)
            {
                this.SearchString = props.SearchStr;
            }
            if (props.Document != null)
            {
                SetDocument(props.Document);
            }
            if (props.SearchReqSpecified)
            {
                // Posted at Background, the priority QueueGenerateDocument also uses, so a rebuild
                // queued earlier in this call runs first and navigation works on the new
                // document's tags.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Search requests reuse tag navigation under a fixed tag name.
                    NavigateTags(props.SearchReq, "__searchResults__");
                }));
            }
            if (props.NavigateTag != null)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    NavigateTags(props.NavigateTag.Direction, props.NavigateTag.TagName);
                }));
            }
        }

        /// <summary>
        /// Shared across generations: ResetAllTags clears its tags before each ToFD call, while it
        /// keeps the search string and document style between them.
        /// </summary>
        readonly TagUtil _tagUtil = new TagUtil();
        /// <summary>
        /// Replaced by a new object on each generation; it starts empty so the size and layout code
        /// can run before any document arrives.
        /// </summary>
        FlowDocument _flowDocument = new FlowDocument();
        /// <summary>
        /// AUTO here means no automatic decision has been made yet; generation and queued layout
        /// reset it to AUTO so the choice is made again for new content or a new size.
        /// </summary>
        GtkDocumentSchema.ColumnMode _autoColumnMode = GtkDocumentSchema.ColumnMode.AUTO;
        /// <summary>
        /// Column count of the last paging layout; ComputeAutoColumningPostDocumentRendering
        /// divides the viewer width by it to find the column where the text ends.
        /// </summary>
        int _columnCount = 1;

        public GtkDocumentReaderControl()
        {
            var sw = Stopwatch.StartNew();
            InitializeComponent();

            // The Preview handlers tunnel down before the embedded viewers see wheel and key
            // input, so they can take over wrapping and scrolling; MouseWheel bubbles back up and
            // is used for rerouting.
            MouseWheel += GtkDocumentReaderControl_MouseWheel;
            PreviewMouseWheel += GtkDocumentReaderControl_PreviewMouseWheel;
            PreviewKeyDown += GtkDocumentReaderControl_PreviewKeyDown;

            flowDocPageViewer.MouseWheel += flowDocPageViewer_MouseWheel;
            flowDocPageViewer.SizeChanged += flowDocPageViewer_SizeChanged;

            // With the page viewer as source, ActivePageNumber and TotalPageCount follow its
            // MasterPageNumber and PageCount, and their change callbacks refresh the page-label
            // properties.
            BindingOperations.SetBinding(this, ActivePageNumberProperty, new Binding("MasterPageNumber")
            {
                Source = flowDocPageViewer,
            });
            BindingOperations.SetBinding(this, TotalPageCountProperty, new Binding("PageCount")
            {
                Source = flowDocPageViewer,
            });
            Trace.WriteLine("GtkDocumentReaderControl::InitializeComponent took " + sw.ElapsedMilliseconds + " ms", "INFO");
        }

        /// <summary>
        /// Swallows F3, F, Home and End in both modes. In paging mode, PageUp on page 1 wraps to
        /// the last page and PageDown on the last page wraps to page 1; other keys reach the
        /// viewer.
        /// </summary>
        void GtkDocumentReaderControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The check ignores modifiers, so every F or F3 press is marked handled before the
            // viewers receive it.
            if (e.Key == Key.F3 || e.Key == Key.F)
            {
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Home || e.Key == Key.End)
            {
                e.Handled = true;
                return;
            }
            // In scrolling mode PageUp and PageDown are left to the scroll viewer.
            if (!InPagingMode) return;
            if (ActivePageNumber == 1 && e.Key == Key.PageUp)
            {
                this.flowDocPageViewer.GoToPage(TotalPageCount);
                e.Handled = true;
            }
            else if (ActivePageNumber == TotalPageCount && e.Key == Key.PageDown)
            {
                this.flowDocPageViewer.GoToPage(1);
                e.Handled = true;
            }
        }

        /// <summary>
        /// When in ScrollViewer mode, scrolls the FlowDocumentScrollViewer by a fixed
        /// amount per mouse wheel step so that scrolling stays smooth.
        /// 
        /// When in PageViewer mode, wraps around from the first page to the last
        /// page and from the last page to the first page.
        /// </summary>
        void GtkDocumentReaderControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Moves by half the wheel delta: one notch up, with Delta 120, gives VerticalOffset
            // minus 60, and one notch down adds 60.
            if (!InPagingMode)
            {
                // The template part is the ScrollViewer inside the FlowDocumentScrollViewer; it is
                // null if the template has not been applied yet, and the event then goes on
                // unhandled.
                ScrollViewer viewer = flowDocScrollViewer.Template.FindName("PART_ContentHost", flowDocScrollViewer) as ScrollViewer;
                if (viewer == null) return;
                double newValue = viewer.VerticalOffset - e.Delta * 3.0f / 6.0f;
                // Clamped to the range 0 to ExtentHeight before scrolling.
                if (newValue < 0)
                {
                    viewer.ScrollToVerticalOffset(0);
                }
                else if (newValue > viewer.ExtentHeight)
                {
                    viewer.ScrollToVerticalOffset(viewer.ExtentHeight);
                }
                else
                {
                    viewer.ScrollToVerticalOffset(newValue);
                }
                // Handled so the scroll viewer does not apply its own wheel step as well.
                e.Handled = true;
                return;
            }
            // Positive Delta is a wheel-up step; only the two wrap cases are handled here, and
            // other steps go on to the page viewer.
            if (ActivePageNumber == 1 && e.Delta > 0)
            {
                this.flowDocPageViewer.GoToPage(TotalPageCount);
                e.Handled = true;
            }
            else if (ActivePageNumber == TotalPageCount && e.Delta < 0)
            {
                this.flowDocPageViewer.GoToPage(1);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ensures that scroll-wheel events in PageViewer mode are re-routed to
        /// the internal FlowDocumentPageViewer.
        /// </summary>
        void GtkDocumentReaderControl_MouseWheel(System.Object sender, MouseWheelEventArgs e)
        {
            // Arrives here only for wheel turns outside the page viewer, because
            // flowDocPageViewer_MouseWheel marks events from inside it handled; the same args are
            // raised on the page viewer so it turns the page.
            if (InPagingMode)
                this.flowDocPageViewer.RaiseEvent(e);
        }

        /// <summary>
        /// Marks mouse wheel events on the FlowDocumentPageViewer as handled
        /// </summary>
        void flowDocPageViewer_MouseWheel(System.Object sender, MouseWheelEventArgs e)
        {
            // Stops the event from bubbling to this control, whose MouseWheel handler would
            // otherwise raise it on the page viewer a second time.
            e.Handled = true;
        }

        void flowDocPageViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A new size can change how many columns fit; QueueAdjustLayout merges repeated
            // resizes into one pass.
            QueueAdjustLayout();
        }

        #region paging properties

        public int ActivePageNumber
        {
            get { return (int)this.GetValue(ActivePageNumberProperty); }
            set { this.SetValue(ActivePageNumberProperty, value); }
        }
        /// <summary>
        /// Bound from the page viewer's MasterPageNumber in the constructor; the default 0 stands
        /// until the viewer reports a page.
        /// </summary>
        public static readonly DependencyProperty ActivePageNumberProperty =
            DependencyProperty.Register("ActivePageNumber", typeof(int), typeof(GtkDocumentReaderControl),
                new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnActivePageNumberChanged)));

        private static void OnActivePageNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GtkDocumentReaderControl target = (GtkDocumentReaderControl)d;
            Int32 oldValue = (Int32)e.OldValue;
            Int32 newValue = target.ActivePageNumber;
            target.OnActivePageNumberChanged(oldValue, newValue);
        }

        protected virtual void OnActivePageNumberChanged(int oldVal, int newVal)
        {
            // Equal values skip the refresh.
            if (oldVal == newVal) return;
            UpdatePageProps();
        }

        public int TotalPageCount
        {
            get { return (int)this.GetValue(TotalPageCountProperty); }
            set { this.SetValue(TotalPageCountProperty, value); }
        }
        /// <summary>
        /// Bound from the page viewer's PageCount; together with ActivePageNumber it drives the
        /// wrap rules in the key, wheel and page-label handlers.
        /// </summary>
        public static readonly DependencyProperty TotalPageCountProperty =
            DependencyProperty.Register("TotalPageCount", typeof(int), typeof(GtkDocumentReaderControl),
                new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnTotalPageCountChanged)));

        private static void OnTotalPageCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GtkDocumentReaderControl target = (GtkDocumentReaderControl)d;
            Int32 oldValue = (Int32)e.OldValue;
            Int32 newValue = target.TotalPageCount;
            target.OnTotalPageCountChanged(oldValue, newValue);
        }

        protected virtual void OnTotalPageCountChanged(int oldVal, int newVal)
        {
            if (oldVal == newVal) return;
            UpdatePageProps();
        }

        public string PageString
        {
            get { return (string)this.GetValue(PageStringProperty); }
            set { this.SetValue(PageStringProperty, value); }
        }
        /// <summary>
        /// Default is a single space rather than an empty string; it becomes "Page n / m" once
        /// UpdatePageProps runs in paging mode.
        /// </summary>
        public static readonly DependencyProperty PageStringProperty =
            DependencyProperty.Register("PageString", typeof(string), typeof(GtkDocumentReaderControl),
                new FrameworkPropertyMetadata(" "));

        public bool AtLastPage
        {
            get { return (bool)this.GetValue(AtLastPageProperty); }
            set { this.SetValue(AtLastPageProperty, value); }
        }
        public static readonly DependencyProperty AtLastPageProperty =
             DependencyProperty.Register("AtLastPage", typeof(bool), typeof(GtkDocumentReaderControl));

        public bool AtFirstPage
        {
            get { return (bool)this.GetValue(AtFirstPageProperty); }
            set { this.SetValue(AtFirstPageProperty, value); }
        }
        public static readonly DependencyProperty AtFirstPageProperty =
             DependencyProperty.Register("AtFirstPage", typeof(bool), typeof(GtkDocumentReaderControl));

        public bool HasOnlyOnePage
        {
            get { return (bool)this.GetValue(HasOnlyOnePageProperty); }
            set { this.SetValue(HasOnlyOnePageProperty, value); }
        }
        public static readonly DependencyProperty HasOnlyOnePageProperty =
             DependencyProperty.Register("HasOnlyOnePage", typeof(bool), typeof(GtkDocumentReaderControl));

        public bool CollapseHeader
        {
            get { return (bool)this.GetValue(CollapseHeaderProperty); }
            set { this.SetValue(CollapseHeaderProperty, value); }
        }
        public static readonly DependencyProperty CollapseHeaderProperty =
             DependencyProperty.Register("CollapseHeader", typeof(bool), typeof(GtkDocumentReaderControl));

        public bool HideHeaderLabel
        {
            get { return (bool)this.GetValue(HideHeaderLabelProperty); }
            set { this.SetValue(HideHeaderLabelProperty, value); }
        }
        public static readonly DependencyProperty HideHeaderLabelProperty =
            DependencyProperty.Register("HideHeaderLabel", typeof(bool), typeof(GtkDocumentReaderControl));

        /// <summary>
        /// Refreshes the page label, the first and last flags and the header properties. It does
        /// nothing in scrolling mode, so these keep their last paging values there. Posting at
        /// ContextIdle lets the bindings settle both page number and page count, which can change
        /// one after the other, before the values are read.
        /// </summary>
        void UpdatePageProps()
        {
            if (!InPagingMode) return;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
            {
                // Example: page 3 of 5 gives "Page 3 / 5", with AtFirstPage, AtLastPage and
                // HasOnlyOnePage all false.
                PageString = string.Format("Page {0} / {1}", ActivePageNumber, TotalPageCount);
                AtLastPage = (ActivePageNumber == TotalPageCount);
                AtFirstPage = (ActivePageNumber == 1);
                HasOnlyOnePage = (TotalPageCount == 1);
                // AtFirstPage has just been set above, so GetHeaderLabelVisibility reads the
                // current value.
                HideHeaderLabel = GetHeaderLabelVisibility();
                // InPagingMode is read when the posted action runs; while paging it makes
                // CollapseHeader true whatever the header text is.
                CollapseHeader = (_transformer != null && !_transformer.IsHeaderTextNullOrEmpty(_document)) || InPagingMode;
            }));
        }

        /// <summary>
        /// True only when a transformer exists, its header text for the document is not empty, and
        /// the view is scrolling or on page 1; when paging on page 2 the result is false.
        /// </summary>
        bool GetHeaderLabelVisibility()
        {
            return _transformer != null && 
                !_transformer.IsHeaderTextNullOrEmpty(_document) &&
                (!InPagingMode || AtFirstPage);
        }

        /// <summary>
        /// Advances one page and wraps after the last: on page 2 of 5 it goes to 3, and on page 5
        /// of 5 to (5 % 5) + 1 = 1. Calling it in scrolling mode throws.
        /// </summary>
        public void OnPageLabelClick(object sender, RoutedEventArgs e)
        {
            if (!InPagingMode) throw new NotImplementedException("This method is only for Paging Mode");
            this.flowDocPageViewer.GoToPage((ActivePageNumber % TotalPageCount) + 1);
        }

        /// <summary>
        /// Maps the enum to a point delta and applies only the difference to the current
        /// FlowDocument, since its fonts already carry the old delta. Example: LARGE (2) to
        /// EXTRA_SMALL (-4) calls AdjustTextSize(-6). A value the switch does not list leaves the
        /// delta unchanged and returns early.
        /// </summary>
        public void SetTextSize(TextSize textSize)
        {
            var oldDelta = _textSizeDelta;
            switch (textSize)
            {
                case GtkDocumentSchema.TextSize.EXTRA_SMALL: _textSizeDelta = -4; break;
                case GtkDocumentSchema.TextSize.SMALL: _textSizeDelta = -2; break;
                case GtkDocumentSchema.TextSize.NORMAL: _textSizeDelta = 0; break;
                case GtkDocumentSchema.TextSize.LARGE: _textSizeDelta = 2; break;
                case GtkDocumentSchema.TextSize.EXTRA_LARGE: _textSizeDelta = 4; break;
                case GtkDocumentSchema.TextSize.EXTRA_EXTRA_LARGE: _textSizeDelta = 6; break;
            }
            if (_textSizeDelta == oldDelta) return;

            AdjustTextSize(_textSizeDelta - oldDelta);
            // Font size enters the character-width estimate, so the column layout is recomputed
            // too.
            QueueAdjustLayout();
        }


        /// <summary>
        /// The requested mode; AUTO defers to the transformer and to the check made after
        /// rendering, as resolved by GetRealColumnMode.
        /// </summary>
        public GtkDocumentSchema.ColumnMode ColumnMode
        {
            get { return (GtkDocumentSchema.ColumnMode)this.GetValue(ColumnModeProperty); }
            set { this.SetValue(ColumnModeProperty, value); }
        }
        public static readonly DependencyProperty ColumnModeProperty =
            DependencyProperty.Register("ColumnMode", typeof(GtkDocumentSchema.ColumnMode), typeof(GtkDocumentReaderControl),
                new FrameworkPropertyMetadata(GtkDocumentSchema.ColumnMode.AUTO, new PropertyChangedCallback(OnColumnModeChanged)));

        private static void OnColumnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GtkDocumentReaderControl target = (GtkDocumentReaderControl)d;
            GtkDocumentSchema.ColumnMode oldValue = (GtkDocumentSchema.ColumnMode)e.OldValue;
            GtkDocumentSchema.ColumnMode newValue = target.ColumnMode;
            target.OnColumnModeChanged(oldValue, newValue);
        }

        protected virtual void OnColumnModeChanged(GtkDocumentSchema.ColumnMode oldVal, GtkDocumentSchema.ColumnMode newVal)
        {
            if (oldVal == newVal) return;
            // The resolved mode picks the viewer: SCROLLING uses the scroll viewer, and every
            // other value paginates.
            SwitchPageScrollMode(GetRealColumnMode() == GtkDocumentSchema.ColumnMode.SCROLLING);
            QueueAdjustLayout();
        }

        // Switches between paging and scrolling mode
        //  - In paging mode, we use the FlowDocumentPageViewer to display and paginate the _flowDocument
        //  - In scrolling mode, we use the FlowDocumentScrollViewer to display the _flowDocument contiguously
        protected void SwitchPageScrollMode(bool toScrolling)
        {
            if (toScrolling)
            {
                flowDocPageViewer.Visibility = System.Windows.Visibility.Hidden;
                flowDocScrollViewer.Visibility = System.Windows.Visibility.Visible;
                // Detached before the scroll viewer takes the document, because a FlowDocument can
                // be hosted by only one viewer at a time.
                flowDocPageViewer.Document = null;
                flowDocScrollViewer.Document = _flowDocument;
                // The input handlers, UpdatePageProps and QueueAdjustLayout consult this flag to
                // know which viewer is active.
                InPagingMode = false;
            }
            else
            {
                flowDocPageViewer.Visibility = System.Windows.Visibility.Visible;
                flowDocScrollViewer.Visibility = System.Windows.Visibility.Hidden;
                // Same one-host rule in the other direction.
                flowDocScrollViewer.Document = null;
                flowDocPageViewer.Document = _flowDocument;
                InPagingMode = true;
            }
        }

        public bool InPagingMode
        {
            get { return (bool)this.GetValue(InPagingModeProperty); }
            set { this.SetValue(InPagingModeProperty, value); }
        }
        /// <summary>
        /// Defaults to true; SwitchPageScrollMode sets it together with the viewer swap.
        /// </summary>
        public static readonly DependencyProperty InPagingModeProperty =
            DependencyProperty.Register("InPagingMode", typeof(bool), typeof(GtkDocumentReaderControl),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// An explicit mode wins, then the decision cached in _autoColumnMode, then the
        /// transformer's suggestion. The suggestion can itself be AUTO, which CalculateColumnWidth
        /// treats like MULTIPLE.
        /// </summary>
        GtkDocumentSchema.ColumnMode GetRealColumnMode()
        {
            if (ColumnMode != GtkDocumentSchema.ColumnMode.AUTO) return ColumnMode;
            if (_autoColumnMode == GtkDocumentSchema.ColumnMode.AUTO) return _transformer.SuggestedColumnMode();
            return _autoColumnMode;
        }

        public string DocumentStyle
        {
            get { return (string)this.GetValue(DocumentStyleProperty); }
            set { this.SetValue(DocumentStyleProperty, value); }
        }
        /// <summary>
        /// Empty by default; generation uses a non-empty value as the style name of every
        /// transformer except the error one.
        /// </summary>
        public static readonly DependencyProperty DocumentStyleProperty =
            DependencyProperty.Register("DocumentStyle", typeof(string), typeof(GtkDocumentReaderControl),
                new FrameworkPropertyMetadata("", new PropertyChangedCallback(OnDocumentStyleChanged)));

        private static void OnDocumentStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GtkDocumentReaderControl target = (GtkDocumentReaderControl)d;
            string oldValue = (string)e.OldValue;
            string newValue = target.DocumentStyle;
            target.OnDocumentStyleChanged(oldValue, newValue);
        }

        protected virtual void OnDocumentStyleChanged(string oldVal, string newVal)
        {
            if (oldVal == newVal) return;
            // TagUtil gets the transformer's style object before the rebuild, and generation sets
            // it again afterwards.
            if (_transformer != null) _tagUtil.DocStyle = _transformer.DocStyle;
            QueueGenerateDocument();
        }

        /// <summary>
        /// Maps each action to the matching TagUtil move for the named tag; any other value is only
        /// logged.
        /// </summary>
        public void NavigateTags(GtkDocumentSchema.SearchActionType type, string tagName)
        {
            switch (type)
            {
                case SearchActionType.SEARCH_PREV:
                    _tagUtil.GoToPrev(tagName);
                    break;
                case SearchActionType.SEARCH_NEXT:
                    _tagUtil.GoToNext(tagName);
                    break;
                case SearchActionType.SEARCH_FIRST:
                    _tagUtil.JumpToFirst(tagName);
                    break;
                case SearchActionType.SEARCH_LAST:
                    _tagUtil.JumpToLast(tagName);
                    break;
                default:
                    Trace.WriteLine("Navigate Search Type Unimplemented: " + type, "WARN");
                    break;
            }
        }

        public string SearchString
        {
            get { return (string)this.GetValue(SearchStringProperty); }
            set { this.SetValue(SearchStringProperty, value); }
        }
        public static readonly DependencyProperty SearchStringProperty =
            DependencyProperty.Register("SearchString", typeof(string), typeof(GtkDocumentReaderControl),
                new FrameworkPropertyMetadata("", new PropertyChangedCallback(OnSearchStringChanged)));

        private static void OnSearchStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GtkDocumentReaderControl target = (GtkDocumentReaderControl)d;
            string oldValue = (string)e.OldValue;
            string newValue = target.SearchString;
            target.OnSearchStringChanged(oldValue, newValue);
        }

        protected virtual void OnSearchStringChanged(string oldValue, string newValue)
        {
            if (oldValue == newValue) return;
            // Stored in the TagUtil before rebuilding, so the ToFD call in the rebuild receives
            // the new string.
            _tagUtil.SearchString = SearchString;
            QueueGenerateDocument();
        }

        public int MaximumCharactersPerColumn
        {
            get { return (int)this.GetValue(MaximumCharactersPerColumnProperty); }
            set { this.SetValue(MaximumCharactersPerColumnProperty, value); }
        }
        /// <summary>
        /// Default 60; CalculateColumnWidth uses it as the most characters a column may hold in
        /// multi-column paging.
        /// </summary>
        public static readonly DependencyProperty MaximumCharactersPerColumnProperty =
            DependencyProperty.Register("MaximumCharactersPerColumn", typeof(int), typeof(GtkDocumentReaderControl),
                new FrameworkPropertyMetadata(60, new PropertyChangedCallback(OnMaximumCharactersPerColumnChanged)));

        private static void OnMaximumCharactersPerColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GtkDocumentReaderControl target = (GtkDocumentReaderControl)d;
            Int32 oldValue = (Int32)e.OldValue;
            Int32 newValue = target.MaximumCharactersPerColumn;
            target.OnMaximumCharactersPerColumnChanged(oldValue, newValue);
        }

        protected virtual void OnMaximumCharactersPerColumnChanged(int oldValue, int newValue)
        {
            if (oldValue == newValue) return;
            QueueAdjustLayout();
        }
        #endregion

        /// <summary>
        /// Replaces the document and its transformer together and defers rendering; the previous
        /// FlowDocument stays on screen until the queued rebuild runs.
        /// </summary>
        public void SetDocument(GtkDocumentSchema.Document doc)
        {
            _document = doc;
            _transformer = Transformers.Create(_document);
            QueueGenerateDocument();
        }

        /// <summary>
        /// Wraps a message in a one-section document of type "error", titled "Error", with the text
        /// as a preformatted paragraph, and shows it through SetDocument like any other document.
        /// </summary>
        void DisplayErrorText(string text)
        {
            GtkDocumentSchema.Document doc = new GtkDocumentSchema.Document { Type = "error" };
            GtkDocumentSchema.Section errorSection = new GtkDocumentSchema.Section
            {
                Header = new SectionHeader
                {
                    Title = "Error"
                },
                Content = new SectionContent[1],
            };
            errorSection.Content[0] = new SectionContent
            {
                ItemElementName = ItemChoiceType1.PREParagraph,
                Item = text
            };
            doc.Body = new GtkDocumentSchema.Section[1];
            doc.Body[0] = errorSection;
            SetDocument(doc);
        }

        bool _needToGenerate;
        /// <summary>
        /// Each call posts an action, but the flag lets only the first one to run do the rebuild;
        /// later ones find it cleared and return. While the control is not loaded the action
        /// returns with the flag still set, so the rebuild waits for the next call.
        /// </summary>
        void QueueGenerateDocument()
        {
            _needToGenerate = true;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (!_needToGenerate || !IsLoaded) return;
                _needToGenerate = false;

                var sw = Stopwatch.StartNew();
                // Clears the automatic column decision so the new content is judged afresh.
                _autoColumnMode = ColumnMode.AUTO;

                try
                {
                    // Tags from the old document are dropped before ToFD registers new ones.
                    _tagUtil.ResetAllTags();
                    if (_document != null && _transformer != null)
                    {
                        // A style that a request named replaces the transformer's own dictionary; the
                        // error document keeps its own.
                        if (!string.IsNullOrEmpty(DocumentStyle) && !(_transformer is TransformerError)) _transformer.DocStyle.StyleName = DocumentStyle;
                        // A new FlowDocument object; the viewers keep the old one until
                        // SwitchPageScrollMode below attaches this one.
                        _flowDocument = _transformer.ToFD(_document, _tagUtil);
                        if (ColumnMode == ColumnMode.AUTO && _autoColumnMode == ColumnMode.AUTO)
                        {
                            // Caches the transformer's suggestion; if that is itself AUTO,
                            // AdjustLayout later decides from the rendered pages.
                            _autoColumnMode = _transformer.SuggestedColumnMode();
                        }
                        headerPanel.Children.Clear();
                        // The header panel is emptied and refilled from the transformer for each
                        // document.
                        headerPanel.Children.Add(_transformer.GenerateHeader(_document));
                        HideHeaderLabel = GetHeaderLabelVisibility();
                        _tagUtil.DocStyle = _transformer.DocStyle;
                        // Applies the whole current delta, not a difference as SetTextSize does,
                        // because the document was just built.
                        AdjustTextSize(_textSizeDelta);
                    }
                }
                catch (Exception e)
                {
                    // Queues another rebuild that shows the error document; this pass goes on and
                    // shows whatever _flowDocument holds now.
                    DisplayErrorText(e.Message);
                }
                // Runs after a failure too, so the view is switched either way.
                if (GetRealColumnMode() == ColumnMode.SCROLLING)
                {
                    SwitchPageScrollMode(true);
                }
                else
                {
                    SwitchPageScrollMode(false);
                }

                // SwitchPageScrollMode has already attached _flowDocument to the active viewer, so
                // this assignment repeats it.
                if (InPagingMode)
                {
                    flowDocPageViewer.Document = _flowDocument;
                }
                else
                {
                    flowDocScrollViewer.Document = _flowDocument;
                    // A new document starts at the top in scrolling mode.
                    ScrollToTop();
                }

                // Called directly rather than through QueueAdjustLayout, so the new document gets
                // its columns in this same pass, and in scrolling mode as well.
                AdjustLayout();
                UpdatePageProps();
                sw.Stop();
                Trace.WriteLine("GtkDocumentReader:: Creating/Displaying document took " + sw.ElapsedMilliseconds + " ms", "INFO");
            }));
        }

        bool _needToAdjustLayout;
        /// <summary>
        /// Only paging with a document needs this pass; in scrolling mode the transformer hears of
        /// sizes only from generation. ApplicationIdle is below Background, so a pending rebuild
        /// runs first. The flag merges a burst of calls, such as many SizeChanged events during a
        /// resize, into one pass.
        /// </summary>
        void QueueAdjustLayout()
        {
            if (!InPagingMode) return;
            if (_document == null) return;

            _needToAdjustLayout = true;

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                if (!_needToAdjustLayout) return;
                _needToAdjustLayout = false;

                var sw = Stopwatch.StartNew();
                // Clears the automatic decision so the new width is judged again, starting from a
                // multi-column layout.
                _autoColumnMode = ColumnMode.AUTO;

                AdjustLayout();
                sw.Stop();
                Trace.WriteLine("GtkDocumentReader::AdjustLayout took " + sw.ElapsedMilliseconds + " ms", "INFO");
            }));
        }

        /// <summary>
        /// In scrolling mode it only reports the scroll viewer's size to the transformer as one
        /// column. In paging mode it computes columns, sets them on the FlowDocument and tells the
        /// transformer. While the automatic mode is undecided it posts a check of the rendered
        /// result and, unless that returns MULTIPLE, lays out again; that second pass posts nothing
        /// more because the decision is then set.
        /// </summary>
        void AdjustLayout()
        {
            if (!InPagingMode && _transformer != null)
            {
                _transformer.OnLayoutChanged(flowDocScrollViewer.ActualWidth,
                    1, flowDocScrollViewer.ActualHeight, InPagingMode);
                return;
            }

            // With no hosted document, or before the first arrange, there is nothing to measure; a
            // later SizeChanged queues the layout again.
            if (flowDocPageViewer.Document == null) return;
            if (flowDocPageViewer.ActualWidth == 0)
            {
                Trace.WriteLine("Skipping AdjustLayout because ActualWidth == 0", "WARN");
                return;
            }

            double columnWidth, columnGap, realColumnWidth;
            int columnCount;
            // Same caching as in generation; if the transformer still answers AUTO, the columns
            // below are computed as MULTIPLE and the posted check decides.
            if (ColumnMode == ColumnMode.AUTO && _autoColumnMode == ColumnMode.AUTO)
            {
                _autoColumnMode = _transformer.SuggestedColumnMode();
            }

            columnWidth = columnGap = 0d;
            columnCount = 0;
            realColumnWidth = 0;
            // All four values start at zero and either branch sets each of them.
            CalculateColumnWidth(ref columnWidth, ref columnGap, ref columnCount, ref realColumnWidth);
            // Gap and width go onto the FlowDocument, while the count and the width net of gaps
            // are kept for the transformer and for the rendering check.
            _flowDocument.ColumnGap = columnGap;
            _flowDocument.ColumnWidth = columnWidth;
            _columnCount = columnCount;
            _columnWidth = realColumnWidth;

            _transformer.OnLayoutChanged(_columnWidth, _columnCount,
                flowDocPageViewer.ActualHeight, InPagingMode);

            if (ColumnMode == ColumnMode.AUTO && _autoColumnMode == ColumnMode.AUTO)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Runs at Background, below render priority, so the layout just set has been
                    // drawn before it is measured.
                    _autoColumnMode = ComputeAutoColumningPostDocumentRendering();
                    if (_autoColumnMode != GtkDocumentSchema.ColumnMode.MULTIPLE) AdjustLayout();
                }));
            }
        }

        /// <summary>
        /// Multiplied by character count and effective font size in CalculateCharactersWidth to
        /// estimate a text width.
        /// </summary>
        const double _fixedWidthStyleFactor = 0.563;
        /// <summary>
        /// SINGLE takes the whole viewer width. Otherwise the gap is two characters wide, and
        /// columns are added until each holds no more than MaximumCharactersPerColumn. Example with
        /// a 16 point content font, no delta, width 1200 and no margins: gap 18 and maximum 540;
        /// one column of 1200 and two of 591 are too wide, three give 388; the count check gives
        /// (1200 + 18) / (388 + 18) = 3, and the real width stays 388.
        /// </summary>
        void CalculateColumnWidth(ref double columnWidth, ref double columnGap, ref int columnCount, ref double realColumnWidth)
        {
            if (!InPagingMode) throw new NotImplementedException("This method is only for Paging Mode");
            if (GetRealColumnMode() == GtkDocumentSchema.ColumnMode.SINGLE)
            {
                columnWidth = flowDocPageViewer.ActualWidth;
                columnCount = 1;
                columnGap = 0;
                realColumnWidth = columnWidth;
            }
            else // GtkDocumentSchema.ColumnMode.MULTIPLE
            {
                // A throwaway paragraph with the content style supplies the font size and margins
                // the estimate uses.
                Paragraph sampleParagraph = new Paragraph
                {
                    Style = _transformer.DocStyle.GetStyle("style_content"),
                };
                columnGap = CalculateCharactersWidth(2, sampleParagraph);
                var maxColumnWidth = CalculateCharactersWidth(MaximumCharactersPerColumn, sampleParagraph);
                // The styled paragraph's left and right margins are taken off the viewer width.
                var availableWidth = flowDocPageViewer.ActualWidth - (sampleParagraph.Margin.Left + sampleParagraph.Margin.Right);

                columnWidth = availableWidth;
                columnCount = 1;
                // Ends once a column is no wider than the maximum; if the whole width already
                // fits, one column remains.
                while (columnWidth > maxColumnWidth)
                {
                    columnCount += 1;
                    columnWidth = (availableWidth - (columnCount - 1) * columnGap) / columnCount;
                }
                // Recounts how many column-plus-gap units fit, then spreads the width evenly over
                // that count.
                columnCount = (int)((availableWidth + columnGap) / (columnWidth + columnGap));
                realColumnWidth = (availableWidth - (columnCount - 1) * columnGap) / columnCount;
            }
        }

        /// <summary>
        /// Decides AUTO from the paginated result. More than one page, no document, or a last
        /// character without a usable position gives MULTIPLE. Text ending in the first of several
        /// columns, or in the second but within the top quarter of the page, gives SINGLE. Example:
        /// width 1200 and 3 columns give 400 each; a last character at x 350 is column 1, so
        /// SINGLE; at x 500 and y 100 on a 600 high page it is column 2 above 150, also SINGLE.
        /// </summary>
        GtkDocumentSchema.ColumnMode ComputeAutoColumningPostDocumentRendering()
        {
            if (!InPagingMode) throw new NotImplementedException("This method is only for Paging Mode");
            if (flowDocPageViewer.Document == null) return ColumnMode.MULTIPLE;

            // Forces pagination now so PageCount can be read.
            flowDocPageViewer.Document.DocumentPaginator.ComputePageCount();
            if (flowDocPageViewer.Document.DocumentPaginator.IsPageCountValid && flowDocPageViewer.Document.DocumentPaginator.PageCount > 1)
            {
                return GtkDocumentSchema.ColumnMode.MULTIPLE;
            }

            var lastPosition = _flowDocument.ContentEnd.GetNextContextPosition(LogicalDirection.Backward);
            if (lastPosition == null) return GtkDocumentSchema.ColumnMode.MULTIPLE;
            Point lastCharBottomRight = lastPosition.GetCharacterRect(LogicalDirection.Backward).BottomRight;
            if (double.IsInfinity(lastCharBottomRight.X)) return GtkDocumentSchema.ColumnMode.MULTIPLE;

            // Column width here is the viewer width divided evenly, without gaps or margins.
            int mostRightColumnIndex = (int)(lastCharBottomRight.X / (flowDocPageViewer.ActualWidth / _columnCount) + 1);
            if (mostRightColumnIndex == 1 && _columnCount > 1)
            {
                return GtkDocumentSchema.ColumnMode.SINGLE;
            }
            if (mostRightColumnIndex == 2 && lastCharBottomRight.Y < 0.25 * flowDocPageViewer.ActualHeight)
            {
                return GtkDocumentSchema.ColumnMode.SINGLE;
            }
            return GtkDocumentSchema.ColumnMode.MULTIPLE;
        }

        private void ScrollToTop()
        {
            // Only the scroll viewer is reset; its inner ScrollViewer may not exist yet if the
            // template is not applied, and then nothing happens.
            if (InPagingMode) return;
            ScrollViewer viewer = flowDocScrollViewer.Template.FindName("PART_ContentHost", flowDocScrollViewer) as ScrollViewer;
            if (viewer != null)
            {
                viewer.ScrollToHome();
            }
        }

        /// <summary>
        /// Hands the hyperlink's URI string, as written, to DocumentReaderWrapper and marks the
        /// click handled so it stops routing.
        /// </summary>
        public static void OnLinkClicked(object sender, RoutedEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;
            string url = link.NavigateUri.OriginalString;
            DocumentReaderWrapper.ScSendLinkClicked(url);
            e.Handled = true;
        }

        /// <summary>
        /// Truncates to a whole number: the cast binds before the multiplication, and * 100 / 100
        /// on an int changes nothing, so 540.48 becomes 540. The size used is FontSize plus the
        /// text delta, so a 16 point font at delta 2 counts as 18.
        /// </summary>
        double CalculateCharactersWidth(int charNum, Paragraph p)
        {
            var originalWidth = _fixedWidthStyleFactor * charNum * (p.FontSize + _textSizeDelta);
            return (int)originalWidth * 100 / 100;
        }

        /// <summary>
        /// Walks the block tree with a stack instead of recursion, adding delta to each paragraph's
        /// direct inlines and descending into figures, table cells and list items. Block types
        /// other than Paragraph, Table and List are not entered, and inlines nested inside a Span
        /// are not visited. Visit order does not matter because each block is touched once.
        /// </summary>
        public void AdjustTextSize(int delta)
        {
            Stack<Block> elementStack = new Stack<Block>();
            foreach (Block element in _flowDocument.Blocks)
            {
                elementStack.Push(element);
            }

            while (elementStack.Count > 0)
            {
                Block bl = elementStack.Pop();
                if (bl is Paragraph)
                {
                    Paragraph p = bl as Paragraph;
                    foreach (Inline inline in p.Inlines)
                    {
                        // A Figure's own size is left alone; its blocks are pushed and adjusted in
                        // their turn.
                        if (inline is Figure)
                        {
                            Figure figure = inline as Figure;
                            foreach (Block childElement in figure.Blocks)
                            {
                                elementStack.Push(childElement);
                            }
                        }
                        else
                        {
                            inline.FontSize += delta;
                        }
                        // Checked after the size change, so an icon-mode image takes the new font
                        // size.
                        if (inline is InlineUIContainer)
                        {
                            InlineUIContainer c = inline as InlineUIContainer;
                            ImageBoxControl i = c.Child as ImageBoxControl;
                            if (i != null && i.IsIconMode)
                            {
                                i.SetIconSize(inline.FontSize);
                            }
                        }
                    }
                }
                else if (bl is Table)
                {
                    Table t = bl as Table;
                    foreach (TableRowGroup rg in t.RowGroups)
                    {
                        foreach (TableRow r in rg.Rows)
                        {
                            foreach (TableCell cell in r.Cells)
                            {
                                foreach (Block b in cell.Blocks)
                                {
                                    elementStack.Push(b);
                                }
                            }
                        }
                    }
                }
                else if (bl is List)
                {
                    List l = bl as List;
                    foreach (ListItem li in l.ListItems)
                    {
                        foreach (Block b in li.Blocks)
                        {
                            elementStack.Push(b);
                        }
                    }
                }
            }
        }
    }
}
