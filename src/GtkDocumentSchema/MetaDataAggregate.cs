namespace GtkDocumentSchema {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class MetaDataAggregate {
        private MetaDataNameValue[] elementsField;

        [System.Xml.Serialization.XmlElementAttribute("elements")]
        public MetaDataNameValue[] elements {
            get {
                return this.elementsField;
            }
            set {
                this.elementsField = value;
            }
        }
    }
}
