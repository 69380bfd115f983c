namespace GtkDocumentSchema {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public enum ColumnMode {
        SINGLE,
        MULTIPLE,
        AUTO,
        SCROLLING,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public enum TextSize {
        EXTRA_SMALL,
        SMALL,
        NORMAL,
        LARGE,
        EXTRA_LARGE,
        EXTRA_EXTRA_LARGE,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public enum SearchActionType {
        SEARCH_FIRST,
        SEARCH_LAST,
        SEARCH_PREV,
        SEARCH_NEXT,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument")]
    public enum Alignment {
        Left,
        Center,
        Right,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument", IncludeInSchema=false)]
    public enum ItemChoiceType {
        theNull,
        theBool,
        theInt,
        theString,
        theDouble,
        theTime,
        theDate,
        theDatetime,
        theAggregate,
        theIntArray,
        theStringArray,
        theDoubleArray,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:x-bloomberg-com:gtkdocument", IncludeInSchema=false)]
    public enum ItemChoiceType1 {
        MLLParagraph,
        PREParagraph,
        Table,
        MLLExParagraph,
        List,
        EmbeddedObject,
    }
}
