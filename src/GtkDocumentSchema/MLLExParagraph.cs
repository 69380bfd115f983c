namespace GtkDocumentSchema {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class MLLExParagraph {
        private string contentField;

        private string styleField;

        private EmbeddedObject[] embeddedObjectField;

        public string Content {
            get {
                return this.contentField;
            }
            set {
                this.contentField = value;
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

        [System.Xml.Serialization.XmlElementAttribute("EmbeddedObject")]
        public EmbeddedObject[] EmbeddedObject {
            get {
                return this.embeddedObjectField;
            }
            set {
                this.embeddedObjectField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class ObjectItem {
        private object itemField;

        [System.Xml.Serialization.XmlElementAttribute("Picture", typeof(ObjPicture))]
        [System.Xml.Serialization.XmlElementAttribute("Video", typeof(ObjVideo))]
        public object Item {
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
    public class ObjPicture {
        private int bbidField;

        private string captionField;

        private string clickUriField;

        private string tooltipField;

        public int Bbid {
            get {
                return this.bbidField;
            }
            set {
                this.bbidField = value;
            }
        }

        public string Caption {
            get {
                return this.captionField;
            }
            set {
                this.captionField = value;
            }
        }

        public string ClickUri {
            get {
                return this.clickUriField;
            }
            set {
                this.clickUriField = value;
            }
        }

        public string Tooltip {
            get {
                return this.tooltipField;
            }
            set {
                this.tooltipField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public class ObjVideo {
        private int bbidField;

        private int previewBbidField;

        private string captionField;

        private string clickUriField;

        private string tooltipField;

        public int Bbid {
            get {
                return this.bbidField;
            }
            set {
                this.bbidField = value;
            }
        }

        public int PreviewBbid {
            get {
                return this.previewBbidField;
            }
            set {
                this.previewBbidField = value;
            }
        }

        public string Caption {
            get {
                return this.captionField;
            }
            set {
                this.captionField = value;
            }
        }

        public string ClickUri {
            get {
                return this.clickUriField;
            }
            set {
                this.clickUriField = value;
            }
        }

        public string Tooltip {
            get {
                return this.tooltipField;
            }
            set {
                this.tooltipField = value;
            }
        }
    }
}
