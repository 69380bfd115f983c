namespace GtkDocumentSchema {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class List {
        private string typeField;

        private SectionContent[] itemsField;

        private SectionContent[][] listItemsField;

        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Items")]
        public SectionContent[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Items", typeof(SectionContent[]), IsNullable=false)]
        public SectionContent[][] ListItems {
            get {
                return this.listItemsField;
            }
            set {
                this.listItemsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class SectionContent {
        private object itemField;

        private ItemChoiceType1 itemElementNameField;

        [System.Xml.Serialization.XmlElementAttribute("PREParagraph", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Table", typeof(Table))]
        [System.Xml.Serialization.XmlElementAttribute("EmbeddedObject", typeof(EmbeddedObject))]
        [System.Xml.Serialization.XmlElementAttribute("MLLParagraph", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("List", typeof(List))]
        [System.Xml.Serialization.XmlElementAttribute("MLLExParagraph", typeof(MLLExParagraph))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType1 ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class EmbeddedObject {
        private ObjectItem objField;

        private Alignment hAlignmentField;

        private bool withBorderField;

        public EmbeddedObject() {
            this.withBorderField = true;
        }

        public ObjectItem Obj {
            get {
                return this.objField;
            }
            set {
                this.objField = value;
            }
        }

        public Alignment HAlignment {
            get {
                return this.hAlignmentField;
            }
            set {
                this.hAlignmentField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool WithBorder {
            get {
                return this.withBorderField;
            }
            set {
                this.withBorderField = value;
            }
        }
    }
}
