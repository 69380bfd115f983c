namespace GtkDocumentSchema {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class MetaDataNameValue {
        private string nameField;

        private MetaDataValueType valueField;

        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        public MetaDataValueType value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class MetaDataValueType {
        private object itemField;

        private ItemChoiceType itemElementNameField;

        [System.Xml.Serialization.XmlElementAttribute("theDatetime", typeof(System.DateTime))]
        [System.Xml.Serialization.XmlElementAttribute("theBool", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("theNull", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("theString", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("theStringArray", typeof(MetaDataStringArray))]
        [System.Xml.Serialization.XmlElementAttribute("theTime", typeof(System.DateTime), DataType="time")]
        [System.Xml.Serialization.XmlElementAttribute("theDouble", typeof(double))]
        [System.Xml.Serialization.XmlElementAttribute("theDate", typeof(System.DateTime), DataType="date")]
        [System.Xml.Serialization.XmlElementAttribute("theDoubleArray", typeof(MetaDataDoubleArray))]
        [System.Xml.Serialization.XmlElementAttribute("theInt", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("theIntArray", typeof(MetaDataIntArray))]
        [System.Xml.Serialization.XmlElementAttribute("theAggregate", typeof(MetaDataAggregate))]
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
        public ItemChoiceType ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }
}
