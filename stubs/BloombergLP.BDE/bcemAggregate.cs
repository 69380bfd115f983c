// A small replacement, written for this project from its callers, for the schema-driven BDE
// aggregate library, which is not available here. An aggregate is a value of a schema type,
// filled from XML or from BER and encoded back to BER.
//
// BER conventions (X.690, definite lengths):
// - A top-level record is a universal SEQUENCE (0x30). Inside a record each set field carries
//   the context tag [n] of its position in the type, implicitly (it replaces the universal tag):
//   a scalar is primitive [n], a record is constructed [n] holding its own fields.
// - A choice is encoded like a record holding at most one field: its selected alternative under
//   that alternative's context tag.
// - An array is a constructed [n] holding its elements with universal tags: SEQUENCE for records
//   and choices, INTEGER, BOOLEAN, REAL, UTF8String or OCTET STRING for scalars.
// - INTEGER is minimal two's complement; REAL is the decimal form NR3 with round-trip text;
//   strings and enumeration values are UTF8String; dates and times are ISO 8601 text ("o"
//   format, kind preserved); base64Binary is an OCTET STRING.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BloombergLP.BDE
{
    /// <summary>
    /// A value of a schema type: a record or choice, a scalar, or an array of either. Unset
    /// fields are still aggregates, reporting isNull.
    /// </summary>
    public class bcemAggregate
    {
        private const int Universal = 0x00;
        private const int Context = 0x80;
        private static readonly Encoding Utf8 = new UTF8Encoding(false, true);

        private readonly FieldKind _kind;
        private readonly RecordDef _record;
        private readonly bool _isArray;
        private bool _set;
        private object _value;
        private bcemAggregate[] _fields;
        private readonly List<bcemAggregate> _items = new List<bcemAggregate>();

        /// <summary>
        /// An empty value of the named complexType.
        /// </summary>
        public bcemAggregate(bdemSchema schema, string typeName)
            : this(FieldKind.Record, (schema ?? throw new ArgumentNullException("schema")).GetRecord(typeName), false)
        {
        }

        private bcemAggregate(FieldKind kind, RecordDef record, bool isArray)
        {
            _kind = kind;
            _record = record;
            _isArray = isArray;
            Clear();
        }

        /// <summary>True when the value is unset; an array is unset when it has no element.</summary>
        public bool isNull
        {
            get { return _isArray ? _items.Count == 0 : !_set; }
        }

        /// <summary>The element count of an array, 0 for anything else.</summary>
        public int length
        {
            get { return _isArray ? _items.Count : 0; }
        }

        public bcemAggregate this[int index]
        {
            get
            {
                if (!_isArray) throw new InvalidOperationException("The value is not an array.");
                return _items[index];
            }
        }

        /// <summary>
        /// The named field of a record or choice; an unset aggregate when the field is not set.
        /// </summary>
        public bcemAggregate field(string name)
        {
            if (_record == null || _isArray) throw new InvalidOperationException("The value is not a record.");
            int index = _record.IndexOf(name);
            if (index < 0) throw new ArgumentException("Type " + _record.Name + " has no field '" + name + "'.", "name");
            return FieldAt(index);
        }

        public string asString() { return Scalar(FieldKind.String, (string)null); }
        public int asInt() { return Scalar(FieldKind.Int, 0); }
        public bool asBool() { return Scalar(FieldKind.Bool, false); }
        public double asDouble() { return Scalar(FieldKind.Double, 0.0); }
        public DateTime asDateTime() { return Scalar(FieldKind.DateTime, default(DateTime)); }

        /// <summary>
        /// The bytes of a base64Binary value.
        /// </summary>
        public Array asArray() { return Scalar(FieldKind.Binary, new byte[0]); }

        /// <summary>
        /// Fills this record from an XML element whose children are its fields, matched by local
        /// name. Repeated elements fill an array; an undeclared element throws.
        /// </summary>
        public void XmlDecode(string xml)
        {
            CheckTopLevel();
            XElement root = XElement.Parse(xml);
            Clear();
            FromXml(root);
        }

        public byte[] BerEncode()
        {
            CheckTopLevel();
            var output = new MemoryStream();
            WriteTlv(output, Universal, true, 16, Contents());
            return output.ToArray();
        }

        public void BerDecode(byte[] data)
        {
            CheckTopLevel();
            if (data == null) throw new ArgumentNullException("data");
            int position = 0;
            Tlv tlv = ReadTlv(data, ref position, data.Length);
            if (tlv.Class != Universal || tlv.Tag != 16 || !tlv.Constructed)
            {
                throw new InvalidDataException("BER data for " + _record.Name + " does not start with a SEQUENCE.");
            }
            if (position != data.Length) throw new InvalidDataException("Unexpected bytes after the " + _record.Name + " value.");
            Clear();
            FromBer(data, tlv);
        }

        private void CheckTopLevel()
        {
            if (_record == null || _isArray) throw new InvalidOperationException("Only a record can be decoded or encoded.");
        }

        private void Clear()
        {
            _set = false;
            _value = null;
            _fields = _record == null ? null : new bcemAggregate[_record.Fields.Count];
            _items.Clear();
        }

        private bcemAggregate FieldAt(int index)
        {
            if (_fields[index] == null)
            {
                FieldDef def = _record.Fields[index];
                _fields[index] = new bcemAggregate(def.Kind, def.Record, def.IsArray);
            }
            return _fields[index];
        }

        private bcemAggregate NewElement()
        {
            var element = new bcemAggregate(_kind, _record, false);
            _items.Add(element);
            return element;
        }

        private T Scalar<T>(FieldKind kind, T unset)
        {
            if (_isArray || _record != null || _kind != kind)
            {
                throw new InvalidOperationException("The value is not of kind " + kind + ".");
            }
            return _set ? (T)_value : unset;
        }

        private string Describe()
        {
            return _record != null ? _record.Name : _kind.ToString();
        }

        // ---- XML ----

        private void FromXml(XElement element)
        {
            _set = true;
            if (_record == null)
            {
                if (element.HasElements) throw new InvalidDataException("Element " + element.Name.LocalName + " holds elements but is a " + _kind + ".");
                _value = ParseText(element.Value);
                return;
            }
            string chosen = null;
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                int index = _record.IndexOf(name);
                if (index < 0) throw new InvalidDataException("Type " + _record.Name + " has no element '" + name + "'.");
                if (_record.IsChoice && chosen != null && chosen != name)
                {
                    throw new InvalidDataException("Choice " + _record.Name + " holds both " + chosen + " and " + name + ".");
                }
                chosen = name;
                bcemAggregate target = FieldAt(index);
                if (target._isArray)
                {
                    target = target.NewElement();
                }
                else if (target._set)
                {
                    throw new InvalidDataException("Element " + name + " of " + _record.Name + " is repeated.");
                }
                target.FromXml(child);
            }
        }

        private object ParseText(string text)
        {
            switch (_kind)
            {
                case FieldKind.String: return text;
                case FieldKind.Int: return XmlConvert.ToInt32(text);
                case FieldKind.Bool: return XmlConvert.ToBoolean(text);
                case FieldKind.Double: return XmlConvert.ToDouble(text);
                case FieldKind.DateTime: return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
                default: return Convert.FromBase64String(text);
            }
        }

        // ---- BER encoding ----

        /// <summary>
        /// The contents octets of this (non-array) value.
        /// </summary>
        private byte[] Contents()
        {
            if (_record == null) return ScalarContents();
            var output = new MemoryStream();
            for (int i = 0; i < _fields.Length; i++)
            {
                bcemAggregate field = _fields[i];
                if (field == null || field.isNull) continue;
                if (field._isArray)
                {
                    var elements = new MemoryStream();
                    foreach (bcemAggregate item in field._items)
                    {
                        WriteTlv(elements, Universal, item._record != null, item.UniversalTag(), item.Contents());
                    }
                    WriteTlv(output, Context, true, i, elements.ToArray());
                }
                else
                {
                    WriteTlv(output, Context, field._record != null, i, field.Contents());
                }
            }
            return output.ToArray();
        }

        private byte[] ScalarContents()
        {
            switch (_kind)
            {
                case FieldKind.String: return Utf8.GetBytes((string)_value);
                case FieldKind.Int: return IntegerContents((int)_value);
                case FieldKind.Bool: return new[] { (bool)_value ? (byte)0xFF : (byte)0x00 };
                case FieldKind.Double: return RealContents((double)_value);
                case FieldKind.DateTime: return Utf8.GetBytes(((DateTime)_value).ToString("o", CultureInfo.InvariantCulture));
                default: return (byte[])_value;
            }
        }

        private int UniversalTag()
        {
            switch (_kind)
            {
                case FieldKind.Record: return 16;
                case FieldKind.Int: return 2;
                case FieldKind.Bool: return 1;
                case FieldKind.Double: return 9;
                case FieldKind.Binary: return 4;
                default: return 12;
            }
        }

        private static byte[] IntegerContents(int value)
        {
            byte[] bytes = { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
            int start = 0;
            // A leading 0x00 or 0xFF is redundant when the next byte's top bit repeats it.
            while (start < 3 && ((bytes[start] == 0x00 && bytes[start + 1] < 0x80) || (bytes[start] == 0xFF && bytes[start + 1] >= 0x80)))
            {
                start++;
            }
            return bytes.Skip(start).ToArray();
        }

        private static byte[] RealContents(double value)
        {
            if (double.IsNaN(value)) return new byte[] { 0x42 };
            if (double.IsPositiveInfinity(value)) return new byte[] { 0x40 };
            if (double.IsNegativeInfinity(value)) return new byte[] { 0x41 };
            if (value == 0) return BitConverter.DoubleToInt64Bits(value) < 0 ? new byte[] { 0x43 } : new byte[0];
            string text = value.ToString("R", CultureInfo.InvariantCulture);
            if (double.Parse(text, CultureInfo.InvariantCulture) != value) text = value.ToString("G17", CultureInfo.InvariantCulture);
            return new byte[] { 0x03 }.Concat(Encoding.ASCII.GetBytes(text)).ToArray();
        }

        private static void WriteTlv(Stream output, int tagClass, bool constructed, int tag, byte[] contents)
        {
            // The schemas' types have fewer than 31 fields, so every tag fits the first byte.
            if (tag >= 31) throw new NotSupportedException("BER tags above 30 are not supported.");
            output.WriteByte((byte)(tagClass | (constructed ? 0x20 : 0) | tag));
            int length = contents.Length;
            if (length < 0x80)
            {
                output.WriteByte((byte)length);
            }
            else
            {
                int count = length > 0xFFFFFF ? 4 : length > 0xFFFF ? 3 : length > 0xFF ? 2 : 1;
                output.WriteByte((byte)(0x80 | count));
                for (int shift = 8 * (count - 1); shift >= 0; shift -= 8) output.WriteByte((byte)(length >> shift));
            }
            output.Write(contents, 0, contents.Length);
        }

        // ---- BER decoding ----

        private struct Tlv
        {
            public int Class;
            public bool Constructed;
            public int Tag;
            public int Start;
            public int Length;
            public int End { get { return Start + Length; } }
        }

        private static Tlv ReadTlv(byte[] data, ref int position, int end)
        {
            var tlv = new Tlv();
            int first = ReadByte(data, ref position, end);
            tlv.Class = first & 0xC0;
            tlv.Constructed = (first & 0x20) != 0;
            tlv.Tag = first & 0x1F;
            if (tlv.Tag == 0x1F) throw new InvalidDataException("BER tags above 30 are not supported.");
            int length = ReadByte(data, ref position, end);
            if (length >= 0x80)
            {
                int count = length & 0x7F;
                if (count == 0) throw new InvalidDataException("Indefinite BER lengths are not supported.");
                if (count > 4) throw new InvalidDataException("BER length too large.");
                length = 0;
                for (int i = 0; i < count; i++) length = (length << 8) | ReadByte(data, ref position, end);
                if (length < 0) throw new InvalidDataException("BER length too large.");
            }
            if (length > end - position) throw new InvalidDataException("BER data is truncated.");
            tlv.Start = position;
            tlv.Length = length;
            position += length;
            return tlv;
        }

        private static int ReadByte(byte[] data, ref int position, int end)
        {
            if (position >= end) throw new InvalidDataException("BER data is truncated.");
            return data[position++];
        }

        private void FromBer(byte[] data, Tlv tlv)
        {
            _set = true;
            if (tlv.Constructed != (_record != null))
            {
                throw new InvalidDataException("BER value for " + Describe() + " has the wrong form.");
            }
            if (_record == null)
            {
                _value = ParseContents(data, tlv.Start, tlv.Length);
                return;
            }
            int position = tlv.Start;
            int previous = -1;
            while (position < tlv.End)
            {
                Tlv field = ReadTlv(data, ref position, tlv.End);
                if (field.Class != Context || field.Tag >= _record.Fields.Count)
                {
                    throw new InvalidDataException("Type " + _record.Name + " has no field with tag " + field.Tag + ".");
                }
                if (_record.IsChoice && previous >= 0)
                {
                    throw new InvalidDataException("Choice " + _record.Name + " holds more than one alternative.");
                }
                if (field.Tag <= previous)
                {
                    throw new InvalidDataException("Fields of " + _record.Name + " are repeated or out of order.");
                }
                previous = field.Tag;
                bcemAggregate target = FieldAt(field.Tag);
                if (!target._isArray)
                {
                    target.FromBer(data, field);
                    continue;
                }
                if (!field.Constructed) throw new InvalidDataException("Array " + _record.Fields[field.Tag].Name + " is not constructed.");
                int itemPosition = field.Start;
                while (itemPosition < field.End)
                {
                    Tlv item = ReadTlv(data, ref itemPosition, field.End);
                    bcemAggregate element = target.NewElement();
                    if (item.Class != Universal || item.Tag != element.UniversalTag())
                    {
                        throw new InvalidDataException("Array " + _record.Fields[field.Tag].Name + " holds an element with an unexpected tag.");
                    }
                    element.FromBer(data, item);
                }
            }
        }

        private object ParseContents(byte[] data, int start, int length)
        {
            switch (_kind)
            {
                case FieldKind.String:
                    return Utf8.GetString(data, start, length);
                case FieldKind.Int:
                    if (length < 1 || length > 4) throw new InvalidDataException("INTEGER of " + length + " bytes does not fit an int.");
                    int value = (sbyte)data[start];
                    for (int i = 1; i < length; i++) value = (value << 8) | data[start + i];
                    return value;
                case FieldKind.Bool:
                    if (length != 1) throw new InvalidDataException("BOOLEAN must be one byte.");
                    return data[start] != 0;
                case FieldKind.Double:
                    return ParseReal(data, start, length);
                case FieldKind.DateTime:
                    return DateTime.ParseExact(Utf8.GetString(data, start, length), "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                default:
                    var bytes = new byte[length];
                    Array.Copy(data, start, bytes, 0, length);
                    return bytes;
            }
        }

        private static double ParseReal(byte[] data, int start, int length)
        {
            if (length == 0) return 0.0;
            int first = data[start];
            if (length == 1)
            {
                switch (first)
                {
                    case 0x40: return double.PositiveInfinity;
                    case 0x41: return double.NegativeInfinity;
                    case 0x42: return double.NaN;
                    case 0x43: return -0.0;
                }
            }
            if (first < 1 || first > 3) throw new InvalidDataException("Only decimal REAL encodings are supported.");
            string text = Encoding.ASCII.GetString(data, start + 1, length - 1);
            double value;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new InvalidDataException("Invalid decimal REAL '" + text + "'.");
            }
            return value;
        }
    }
}
