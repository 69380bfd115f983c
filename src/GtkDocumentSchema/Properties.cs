namespace GtkDocumentSchema {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    [System.Xml.Serialization.XmlRootAttribute("Request", Namespace="urn:x-bloomberg-com:gtkdocument", IsNullable=false)]
    public class Properties {
        private Document documentField;

        private ColumnMode columnModeField;

        private bool columnModeFieldSpecified;

        private string styleField;

        private TextSize textSizeField;

        private bool textSizeFieldSpecified;

        private string searchStrField;

        private SearchActionType searchReqField;

        private bool searchReqFieldSpecified;

        private NavigateTypeRequest navigateTagField;

        private bool scaleField;

        private bool scaleFieldSpecified;

        public Document Document {
            get {
                return this.documentField;
            }
            set {
                this.documentField = value;
            }
        }

        public ColumnMode ColumnMode {
            get {
                return this.columnModeField;
            }
            set {
                this.columnModeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColumnModeSpecified {
            get {
                return this.columnModeFieldSpecified;
            }
            set {
                this.columnModeFieldSpecified = value;
            }
        }

        public string Style {
            get {
                return this.styleField;
            }
            set {
                this.styleField = value;
            }
        }

        public TextSize TextSize {
            get {
                return this.textSizeField;
            }
            set {
                this.textSizeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TextSizeSpecified {
            get {
                return this.textSizeFieldSpecified;
            }
            set {
                this.textSizeFieldSpecified = value;
            }
        }

        public string SearchStr {
            get {
                return this.searchStrField;
            }
            set {
                this.searchStrField = value;
            }
        }

        public SearchActionType SearchReq {
            get {
                return this.searchReqField;
            }
            set {
                this.searchReqField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SearchReqSpecified {
            get {
                return this.searchReqFieldSpecified;
            }
            set {
                this.searchReqFieldSpecified = value;
            }
        }

        public NavigateTypeRequest NavigateTag {
            get {
                return this.navigateTagField;
            }
            set {
                this.navigateTagField = value;
            }
        }

        public bool Scale {
            get {
                return this.scaleField;
            }
            set {
                this.scaleField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScaleSpecified {
            get {
                return this.scaleFieldSpecified;
            }
            set {
                this.scaleFieldSpecified = value;
            }
        }
    }
}
