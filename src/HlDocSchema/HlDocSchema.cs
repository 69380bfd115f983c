namespace HlDocSchema
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://newsprovider.example/schemas/s_nwsvwr")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://newsprovider.example/schemas/s_nwsvwr", IsNullable=false)]
    public class Request {
        
        private Document documentField;
        
        /// <remarks/>
        public Document Document {
            get {
                return this.documentField;
            }
            set {
                this.documentField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://newsprovider.example/schemas/s_nwsvwr")]
    public class Document {
        
        private Metadata metadataField;
        
        /// <remarks/>
        public Metadata Metadata {
            get {
                return this.metadataField;
            }
            set {
                this.metadataField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://newsprovider.example/schemas/s_nwsvwr")]
    public class Metadata {
        
        private string headlineField;
        
        /// <remarks/>
        public string Headline {
            get {
                return this.headlineField;
            }
            set {
                this.headlineField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://newsprovider.example/schemas/s_nwsvwr")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://newsprovider.example/schemas/s_nwsvwr", IsNullable=false)]
    public class Response {
    }
}
