namespace GtkDocumentSchema {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class Table {
        private string itemField;

        [System.Xml.Serialization.XmlElementAttribute("AsString")]
        public string Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class TableDefinition {
        private string styleField;

        private int[] columnWidthsField;

        private TableRow[] rowsField;

        public string Style {
            get {
                return this.styleField;
            }
            set {
                this.styleField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public int[] ColumnWidths {
            get {
                return this.columnWidthsField;
            }
            set {
                this.columnWidthsField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public TableRow[] Rows {
            get {
                return this.rowsField;
            }
            set {
                this.rowsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class TableRow {
        private bool isHeaderRowField;

        private TableCell[] cellsField;

        public bool IsHeaderRow {
            get {
                return this.isHeaderRowField;
            }
            set {
                this.isHeaderRowField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public TableCell[] Cells {
            get {
                return this.cellsField;
            }
            set {
                this.cellsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class TableCell {
        private int columnSpanField;

        private SectionContent contentField;

        public int ColumnSpan {
            get {
                return this.columnSpanField;
            }
            set {
                this.columnSpanField = value;
            }
        }

        public SectionContent Content {
            get {
                return this.contentField;
            }
            set {
                this.contentField = value;
            }
        }
    }
}
