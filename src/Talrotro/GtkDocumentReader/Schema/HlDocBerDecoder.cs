/*
 * Decodes BER-encoded metadata into an HlDocSchema.Metadata using a schema read from an embedded
 * XSD resource and cached in a static field. DecodeBer loads that schema lazily on first use,
 * decodes the bytes as an aggregate of the "Metadata" type, and copies out only the Headline
 * field, and only when it is not null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using BloombergLP.BDE;

namespace Talrotro.GtkDocumentReader.Schema {
    public class HlDocBerDecoder {
        private static bdemSchema _schema;

        public static HlDocSchema.Metadata DecodeBer(byte[] data) {
            // If loading fails GetSchema returns null, so the field stays null and loading is
            // tried again on the next call.
            if (_schema == null) {
                _schema = GetSchema();
            }

            HlDocSchema.Metadata metadata = new HlDocSchema.Metadata();

            bcemAggregate agg = new bcemAggregate(_schema, "Metadata");
            agg.BerDecode(data);

            bcemAggregate field = agg.field("Headline");
            if (!field.isNull) {
                metadata.Headline = field.asString();
            }

            return metadata;
        }

        public static bdemSchema GetSchema() {
            try {
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                Stream stream = currentAssembly.GetManifestResourceStream("Bloomberg.GtkDocumentReader.Schema.hldoc-1-0.xsd");
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int) stream.Length);

                string str = System.Text.Encoding.UTF8.GetString(bytes);
                // Everything up to and including the XML declaration is cut off, so the schema
                // constructor receives only the text after it.
                if (str.IndexOf("<?xml version='1.0' encoding='UTF-8'?>") >= 0) {
                    str = str.Substring(str.IndexOf("<?xml version='1.0' encoding='UTF-8'?>") + "<?xml version='1.0' encoding='UTF-8'?>".Length);
                }
                return new bdemSchema(str);
            } catch{
                // Any exception while reading or parsing the resource is traced here and the
                // method falls through to return null.
                Trace.WriteLine("Error while getting schema: Bloomberg.GtkDocumentReader.Schema.hldoc-1-0.xsd", "ERROR");
            }
            return null;
         }
    }
}
