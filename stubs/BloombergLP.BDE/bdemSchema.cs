// A small replacement, written for this project from its callers, for the schema-driven BDE
// aggregate library, which is not available here. It reads the subset of XML Schema the
// project's schemas use: named complexTypes holding an xs:sequence or an xs:choice of elements,
// and named simpleTypes, which are treated as their restriction base (enumeration values are
// kept as text and not validated).

using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace BloombergLP.BDE
{
    /// <summary>
    /// The kind of value a field holds. Date, time and dateTime values are all kept as DateTime.
    /// </summary>
    internal enum FieldKind { Record, String, Int, Bool, Double, DateTime, Binary }

    /// <summary>
    /// A named complexType: its fields in declaration order, the position being the BER tag.
    /// </summary>
    internal sealed class RecordDef
    {
        public string Name;
        public bool IsChoice;
        public readonly List<FieldDef> Fields = new List<FieldDef>();

        public int IndexOf(string name)
        {
            for (int i = 0; i < Fields.Count; i++)
            {
                if (Fields[i].Name == name) return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// One element of a complexType. Record is set when Kind is FieldKind.Record.
    /// </summary>
    internal sealed class FieldDef
    {
        public string Name;
        public FieldKind Kind;
        public RecordDef Record;
        public bool IsArray;
    }

    /// <summary>
    /// A schema parsed from XSD text.
    /// </summary>
    public class bdemSchema
    {
        private static readonly XNamespace Xs = "http://www.w3.org/2001/XMLSchema";

        private readonly Dictionary<string, RecordDef> _records = new Dictionary<string, RecordDef>();
        private readonly Dictionary<string, FieldKind> _simpleTypes = new Dictionary<string, FieldKind>();

        public bdemSchema(string xsd)
        {
            if (xsd == null) throw new ArgumentNullException("xsd");
            XElement root = XElement.Parse(xsd);
            if (root.Name != Xs + "schema") throw new FormatException("The root element is not xs:schema.");

            foreach (XElement simple in root.Elements(Xs + "simpleType"))
            {
                XElement restriction = simple.Element(Xs + "restriction");
                if (restriction == null) throw new NotSupportedException("simpleType " + NameOf(simple) + " is not a restriction.");
                _simpleTypes[NameOf(simple)] = ResolveBuiltin(restriction, Attr(restriction, "base"));
            }

            // Records are created first so that fields can refer to types declared later on.
            var declarations = new List<KeyValuePair<RecordDef, XElement>>();
            foreach (XElement complex in root.Elements(Xs + "complexType"))
            {
                var record = new RecordDef { Name = NameOf(complex) };
                _records.Add(record.Name, record);
                declarations.Add(new KeyValuePair<RecordDef, XElement>(record, complex));
            }
            foreach (var declaration in declarations)
            {
                ReadRecord(declaration.Key, declaration.Value);
            }
        }

        /// <summary>
        /// The named complexType; throws when the schema has none of that name.
        /// </summary>
        internal RecordDef GetRecord(string typeName)
        {
            RecordDef record;
            if (typeName == null || !_records.TryGetValue(typeName, out record))
            {
                throw new ArgumentException("The schema has no complexType named '" + typeName + "'.", "typeName");
            }
            return record;
        }

        private void ReadRecord(RecordDef record, XElement complex)
        {
            XElement group = null;
            foreach (XElement child in complex.Elements())
            {
                if (child.Name == Xs + "annotation") continue;
                if (group != null || (child.Name != Xs + "sequence" && child.Name != Xs + "choice"))
                {
                    throw new NotSupportedException("complexType " + record.Name + ": unsupported content " + child.Name.LocalName + ".");
                }
                group = child;
            }
            record.IsChoice = group != null && group.Name == Xs + "choice";
            if (group == null) return;

            foreach (XElement element in group.Elements())
            {
                if (element.Name == Xs + "annotation") continue;
                if (element.Name != Xs + "element")
                {
                    throw new NotSupportedException("complexType " + record.Name + ": unsupported particle " + element.Name.LocalName + ".");
                }
                var field = new FieldDef { Name = NameOf(element) };
                if (record.IndexOf(field.Name) >= 0)
                {
                    throw new FormatException("complexType " + record.Name + " declares " + field.Name + " twice.");
                }
                string maxOccurs = (string)element.Attribute("maxOccurs") ?? "1";
                field.IsArray = maxOccurs == "unbounded" || int.Parse(maxOccurs) > 1;
                ResolveType(field, element, Attr(element, "type"));
                record.Fields.Add(field);
            }
        }

        private void ResolveType(FieldDef field, XElement context, string qname)
        {
            string local;
            if (IsXsName(context, qname, out local))
            {
                field.Kind = Builtin(local);
            }
            else if (_records.TryGetValue(local, out field.Record))
            {
                field.Kind = FieldKind.Record;
            }
            else if (!_simpleTypes.TryGetValue(local, out field.Kind))
            {
                throw new FormatException("Element " + field.Name + " has unknown type '" + qname + "'.");
            }
        }

        private static FieldKind ResolveBuiltin(XElement context, string qname)
        {
            string local;
            if (!IsXsName(context, qname, out local))
            {
                throw new NotSupportedException("A simpleType must restrict a built-in type, not '" + qname + "'.");
            }
            return Builtin(local);
        }

        /// <summary>
        /// Splits a QName and tells whether its prefix (or the default namespace) is XML Schema's.
        /// </summary>
        private static bool IsXsName(XElement context, string qname, out string local)
        {
            int colon = qname.IndexOf(':');
            local = qname.Substring(colon + 1);
            XNamespace ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qname.Substring(0, colon));
            if (ns == null) throw new FormatException("Undeclared namespace prefix in '" + qname + "'.");
            return ns == Xs;
        }

        private static FieldKind Builtin(string local)
        {
            switch (local)
            {
                case "string": return FieldKind.String;
                case "int": return FieldKind.Int;
                case "boolean": return FieldKind.Bool;
                case "double": return FieldKind.Double;
                case "dateTime":
                case "date":
                case "time": return FieldKind.DateTime;
                case "base64Binary": return FieldKind.Binary;
                default: throw new NotSupportedException("Unsupported built-in type xs:" + local + ".");
            }
        }

        private static string NameOf(XElement declaration)
        {
            return Attr(declaration, "name");
        }

        private static string Attr(XElement element, string name)
        {
            string value = (string)element.Attribute(name);
            if (value == null) throw new FormatException(element.Name.LocalName + " has no " + name + " attribute.");
            return value;
        }
    }
}
