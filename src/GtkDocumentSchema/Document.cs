namespace GtkDocumentSchema {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class Document {
        private string typeField;

        private MetaDataNameValue[] metadataField;

        private Section[] bodyField;

        private byte[] metadataAggField;

        private byte[] bodyAggField;

        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Metadata")]
        public MetaDataNameValue[] Metadata {
            get {
                return this.metadataField;
            }
            set {
                this.metadataField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Section[] Body {
            get {
                return this.bodyField;
            }
            set {
                this.bodyField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("MetadataAgg")]
        public byte[] MetadataAgg {
            get {
                return this.metadataAggField;
            }
            set {
                this.metadataAggField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("BodyAgg")]
        public byte[] BodyAgg {
            get {
                return this.bodyAggField;
            }
            set {
                this.bodyAggField = value;
            }
        }
    }
}
