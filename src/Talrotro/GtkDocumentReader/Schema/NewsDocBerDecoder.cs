using System;
using System.Diagnostics;
using System.Text;
using System.Reflection;
using System.IO;
using BloombergLP.BDE;

namespace Talrotro.GtkDocumentReader.Schema {
	/// <summary>
	/// Decodes a BER-encoded Metadata aggregate into a NewsDocSchema.Metadata. Fields that are null
	/// in the message keep the default of the new Metadata object.
	/// </summary>
	public class NewsDocBerDecoder {
		private static bdemSchema _schema;

		public static NewsDocSchema.Metadata DecodeBer(byte[] data) {
			// The schema is loaded on first use and cached. If GetSchema returns null, it is tried
			// again on the next call.
			if (_schema == null)
				_schema = GetSchema();
			NewsDocSchema.Metadata metadata = new NewsDocSchema.Metadata();
			bcemAggregate aggregate = new bcemAggregate(_schema, "Metadata");
			// Any error thrown while decoding propagates to the caller; no partial Metadata is
			// returned.
			aggregate.BerDecode(data);
			bcemAggregate aggregate2 = aggregate.field("Headline");
			if (!aggregate2.isNull) {
				metadata.Headline = aggregate2.asString();
			}
			bcemAggregate aggregate3 = aggregate.field("By");
			if (!aggregate3.isNull) {
				// An empty list gives an empty array, not null, so callers must check Length as
				// well as null.
				metadata.By = new string[aggregate3.length];
				for (int i = 0; i < aggregate3.length; i++) {
					metadata.By[i] = aggregate3[i].asString();
				}
			}
			bcemAggregate aggregate4 = aggregate.field("Timestamp");
			if (!aggregate4.isNull) {
				metadata.Timestamp = aggregate4.asDateTime();
			}
			bcemAggregate aggregate5 = aggregate.field("EmbeddedMultimedia");
			if (!aggregate5.isNull) {
				metadata.EmbeddedMultimedia = new NewsDocSchema.Multimedia[aggregate5.length];
				for (int j = 0; j < aggregate5.length; j++) {
					NewsDocSchema.Multimedia multimedia = new NewsDocSchema.Multimedia();
					// An entry can carry a Picture, a Video, or both. When both are present, the
					// Video assigned below replaces the Picture in Item.
					bcemAggregate aggregate6 = aggregate5[j].field("Picture");
					if (!aggregate6.isNull) {
						multimedia.Item = new NewsDocSchema.Picture();
						if (!aggregate6.field("Id").isNull) {
							((NewsDocSchema.Picture)multimedia.Item).Id = aggregate6.field("Id").asInt();
						}
						if (!aggregate6.field("Caption").isNull) {
							((NewsDocSchema.Picture)multimedia.Item).Caption = aggregate6.field("Caption").asString();
						}
						if (!aggregate6.field("LinkUri").isNull) {
							((NewsDocSchema.Picture)multimedia.Item).LinkUri = aggregate6.field("LinkUri").asString();
						}
					}
					bcemAggregate aggregate7 = aggregate5[j].field("Video");
					if (!aggregate7.isNull) {
						multimedia.Item = new NewsDocSchema.Video();
						if (!aggregate7.field("Id").isNull) {
							((NewsDocSchema.Video)multimedia.Item).Id = aggregate7.field("Id").asInt();
						}
						if (!aggregate7.field("PreviewPicture").isNull) {
							((NewsDocSchema.Video)multimedia.Item).PreviewPicture = aggregate7.field("PreviewPicture").asInt();
						}
						if (!aggregate7.field("Caption").isNull) {
							((NewsDocSchema.Video)multimedia.Item).Caption = aggregate7.field("Caption").asString();
						}
						if (!aggregate7.field("LinkUri").isNull) {
							((NewsDocSchema.Video)multimedia.Item).LinkUri = aggregate7.field("LinkUri").asString();
						}
					}
					// An entry that has neither a Picture nor a Video is still stored, with Item
					// left unset.
					metadata.EmbeddedMultimedia[j] = multimedia;
				}
			}
			bcemAggregate aggregate8 = aggregate.field("Language");
			if (!aggregate8.isNull) {
				// An unrecognised language code leaves Language at its default enum value, so the
				// document is treated as that language instead of raising an error.
				switch (aggregate8.asString()) {
				case "en": {
						metadata.Language = NewsDocSchema.DocumentLang.en;
						break;
					}
				case "ja": {
						metadata.Language = NewsDocSchema.DocumentLang.ja;
						break;
					}
				case "fr": {
						metadata.Language = NewsDocSchema.DocumentLang.fr;
						break;
					}
				case "de": {
						metadata.Language = NewsDocSchema.DocumentLang.de;
						break;
					}
				case "es": {
						metadata.Language = NewsDocSchema.DocumentLang.es;
						break;
					}
				case "pt": {
						metadata.Language = NewsDocSchema.DocumentLang.pt;
						break;
					}
				case "it": {
						metadata.Language = NewsDocSchema.DocumentLang.it;
						break;
					}
				case "zt": {
						metadata.Language = NewsDocSchema.DocumentLang.zt;
						break;
					}
				case "ko": {
						metadata.Language = NewsDocSchema.DocumentLang.ko;
						break;
					}
				case "zh": {
						metadata.Language = NewsDocSchema.DocumentLang.zh;
						break;
					}
				case "th": {
						metadata.Language = NewsDocSchema.DocumentLang.th;
						break;
					}
				case "sv": {
						metadata.Language = NewsDocSchema.DocumentLang.sv;
						break;
					}
				case "fi": {
						metadata.Language = NewsDocSchema.DocumentLang.fi;
						break;
					}
				case "nl": {
						metadata.Language = NewsDocSchema.DocumentLang.nl;
						break;
					}
				case "ms": {
						metadata.Language = NewsDocSchema.DocumentLang.ms;
						break;
					}
				case "ru": {
						metadata.Language = NewsDocSchema.DocumentLang.ru;
						break;
					}
				case "el": {
						metadata.Language = NewsDocSchema.DocumentLang.el;
						break;
					}
				case "pl": {
						metadata.Language = NewsDocSchema.DocumentLang.pl;
						break;
					}
				case "da": {
						metadata.Language = NewsDocSchema.DocumentLang.da;
						break;
					}
				case "et": {
						metadata.Language = NewsDocSchema.DocumentLang.et;
						break;
					}
				case "tr": {
						metadata.Language = NewsDocSchema.DocumentLang.tr;
						break;
					}
				case "no": {
						metadata.Language = NewsDocSchema.DocumentLang.no;
						break;
					}
				case "lv": {
						metadata.Language = NewsDocSchema.DocumentLang.lv;
						break;
					}
				case "lt": {
						metadata.Language = NewsDocSchema.DocumentLang.lt;
						break;
					}
				case "id": {
						metadata.Language = NewsDocSchema.DocumentLang.id;
						break;
					}
				default: {
						break;
					}
				}
			}
			bcemAggregate aggregate9 = aggregate.field("WireMnemonic");
			if (!aggregate9.isNull) {
				metadata.WireMnemonic = aggregate9.asString();
			}
			bcemAggregate aggregate10 = aggregate.field("BnExclusive");
			if (!aggregate10.isNull) {
				metadata.BnExclusive = aggregate10.asBool();
			}
			bcemAggregate aggregate11 = aggregate.field("InfoLine");
			if (!aggregate11.isNull) {
				metadata.InfoLine = aggregate11.asString();
			}
			bcemAggregate aggregate12 = aggregate.field("ExclAnnotation");
			if (!aggregate12.isNull) {
				metadata.ExclAnnotation = aggregate12.asString();
			}
			bcemAggregate aggregate13 = aggregate.field("ColumnMode");
			if (!aggregate13.isNull) {
				string columnMode;
				if ((columnMode = aggregate13.asString()) != null) {
					if (columnMode == "AUTO") {
						metadata.ColumnMode = NewsDocSchema.ColumnMode.AUTO;
					} else if (columnMode == "SINGLE") {
						metadata.ColumnMode = NewsDocSchema.ColumnMode.SINGLE;
					} else if (columnMode == "MULTIPLE") {
						metadata.ColumnMode = NewsDocSchema.ColumnMode.MULTIPLE;
					} else if (columnMode == "SCROLLING") {
						metadata.ColumnMode = NewsDocSchema.ColumnMode.SCROLLING;
					}
				}
				// This flag is set whenever the field is present, even if the string matches none
				// of the four modes. In that case ColumnMode keeps its default while still being
				// marked as specified.
				metadata.ColumnModeSpecified = true;
			}
			bcemAggregate aggregate14 = aggregate.field("Suid");
			if (!aggregate14.isNull) {
				metadata.Suid = aggregate14.asString();
			}
			bcemAggregate aggregate15 = aggregate.field("TimeZone");
			if (!aggregate15.isNull) {
				metadata.TimeZone = aggregate15.asInt();
				// TimeZone is an index into NewsMetadataUtils.timeZoneNames. The flag tells the
				// timestamp formatter to use it in place of the local zone.
				metadata.TimeZoneSpecified = true;
			}
			return metadata;
		}

		/// <summary>
		/// Reads the embedded XSD and builds the schema. Any failure is traced and returns null.
		/// </summary>
		public static bdemSchema GetSchema() {
			const string XmlDeclaration = "<?xml version='1.0' encoding='UTF-8'?>";
			try {
				Assembly exec = Assembly.GetExecutingAssembly();
				Stream stream = exec.GetManifestResourceStream("Talrotro.GtkDocumentReader.Schema.newsdoc-1-0.xsd");
				byte[] data = new byte[stream.Length];
				// This assumes a single Read fills the whole buffer, sized from stream.Length.
				stream.Read(data, 0, (int)stream.Length);
				string text = Encoding.UTF8.GetString(data);

				// Remove not allowed XML declaration (bug in bcem) or NewsDoc meta schema
				if (text.IndexOf(XmlDeclaration) >= 0) {
					// Everything up to and including the declaration is dropped, not only the
					// declaration itself.
					text = text.Substring(text.IndexOf(XmlDeclaration) + XmlDeclaration.Length);
				}

				return new bdemSchema(text);
			} catch (Exception) {
				Trace.WriteLine("Error while getting schema: Talrotro.GtkDocumentReader.Schema.newsdoc-1-0.xsd", "ERROR");
			}
			return null;
		}
	}
}
