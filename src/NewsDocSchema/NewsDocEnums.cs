using System;
using System.Xml.Serialization;

namespace NewsDocSchema
{

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://talrotro.com/schemas/s_nwsvwr")]
public enum DocumentLang {
    /// <remarks/>
    en,

    /// <remarks/>
    ja,

    /// <remarks/>
    fr,

    /// <remarks/>
    de,

    /// <remarks/>
    es,

    /// <remarks/>
    pt,

    /// <remarks/>
    it,

    /// <remarks/>
    zt,

    /// <remarks/>
    ko,

    /// <remarks/>
    zh,

    /// <remarks/>
    th,

    /// <remarks/>
    sv,

    /// <remarks/>
    fi,

    /// <remarks/>
    nl,

    /// <remarks/>
    ms,

    /// <remarks/>
    ru,

    /// <remarks/>
    el,

    /// <remarks/>
    pl,

    /// <remarks/>
    da,

    /// <remarks/>
    et,

    /// <remarks/>
    tr,

    /// <remarks/>
    no,

    /// <remarks/>
    lv,

    /// <remarks/>
    lt,

    /// <remarks/>
    id,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://talrotro.com/schemas/s_nwsvwr")]
public enum ColumnMode {
    /// <remarks/>
    AUTO,

    /// <remarks/>
    SINGLE,

    /// <remarks/>
    MULTIPLE,

    /// <remarks/>
    SCROLLING,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://talrotro.com/schemas/s_nwsvwr", IncludeInSchema = false)]
public enum ItemChoiceType {
    /// <remarks/>
    PREParagraph,

    /// <remarks/>
    MLLParagraph,

    /// <remarks/>
    Table,
}

}
