/*
 * Decodes a BER payload into a NewsDocSchema.Metadata object, using a schema read from an embedded
 * XSD resource and cached in a static field. Each schema field is copied only when the decoded
 * aggregate has it non-null, so missing fields keep the Metadata defaults. String codes for
 * language and column mode are mapped onto enums, and unrecognised codes leave the default value.
 * TimeZone and ColumnMode also set their "Specified" flags, which callers such as
 * GetTimestampAsString check before using the value.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Reflection;
using System.IO;
using BloombergLP.BDE;

namespace Talrotro.GtkDocumentReader.Schema {
	public class NewsDocBerDecoder {
		/// <summary>
		/// Null until the first successful GetSchema; a null result from a failed load makes the
		/// next DecodeBer try loading again.
		/// </summary>
		private static bdemSchema _schema;

		public static NewsDocSchema.Metadata DecodeBer(byte[] data) {
			if (_schema == null)
				_schema = GetSchema();
			NewsDocSchema.Metadata metadata = new NewsDocSchema.Metadata();
			// The root record is looked up by the name "Metadata" in the loaded schema, and
			// BerDecode fills it from the raw bytes.
			bcemAggregate aggregate = new bcemAggregate(_schema, "Metadata");
			aggregate.BerDecode(data);
			bcemAggregate headlineAggregate = aggregate.field("Headline");
			if (!headlineAggregate.isNull) {
				metadata.Headline = headlineAggregate.asString();
			}
			bcemAggregate byAggregate = aggregate.field("By");
			if (!byAggregate.isNull) {
				// A present but empty list yields a zero-length array, for which GetByAsString
				// returns an empty string.
				metadata.By = new string[byAggregate.length];
				for (int i = 0; i < byAggregate.length; i++) {
					metadata.By[i] = byAggregate[i].asString();
				}
			}
			bcemAggregate timestampAggregate = aggregate.field("Timestamp");
			if (!timestampAggregate.isNull) {
				metadata.Timestamp = timestampAggregate.asDateTime();
			}
			bcemAggregate multimediaAggregate = aggregate.field("EmbeddedMultimedia");
			if (!multimediaAggregate.isNull) {
				metadata.EmbeddedMultimedia = new NewsDocSchema.Multimedia[multimediaAggregate.length];
				for (int j = 0; j < multimediaAggregate.length; j++) {
					NewsDocSchema.Multimedia multimedia = new NewsDocSchema.Multimedia();
					// Picture is handled first and Video second, so if both are present the Video
					// assignment replaces Item. If neither is present, Item stays null.
					bcemAggregate pictureAggregate = multimediaAggregate[j].field("Picture");
					if (!pictureAggregate.isNull) {
						multimedia.Item = new NewsDocSchema.Picture();
						// Each optional sub-field is copied separately, so a picture can have only
						// some of Id, Caption and LinkUri set.
						if (!pictureAggregate.field("Id").isNull) {
							((NewsDocSchema.Picture)multimedia.Item).Id = pictureAggregate.field("Id").asInt();
						}
						if (!pictureAggregate.field("Caption").isNull) {
							((NewsDocSchema.Picture)multimedia.Item).Caption = pictureAggregate.field("Caption").asString();
						}
						if (!pictureAggregate.field("LinkUri").isNull) {
							((NewsDocSchema.Picture)multimedia.Item).LinkUri = pictureAggregate.field("LinkUri").asString();
						}
					}
					bcemAggregate videoAggregate = multimediaAggregate[j].field("Video");
					if (!videoAggregate.isNull) {
						multimedia.Item = new NewsDocSchema.Video();
						if (!videoAggregate.field("Id").isNull) {
							((NewsDocSchema.Video)multimedia.Item).Id = videoAggregate.field("Id").asInt();
						}
						if (!videoAggregate.field("PreviewPicture").isNull) {
							((NewsDocSchema.Video)multimedia.Item).PreviewPicture = videoAggregate.field("PreviewPicture").asInt();
						}
						if (!videoAggregate.field("Caption").isNull) {
							((NewsDocSchema.Video)multimedia.Item).Caption = videoAggregate.field("Caption").asString();
						}
						if (!videoAggregate.field("LinkUri").isNull) {
							((NewsDocSchema.Video)multimedia.Item).LinkUri = videoAggregate.field("LinkUri").asString();
						}
					}
					// Every list position gets a Multimedia object, even one with a null Item, so
					// the array length matches the decoded list.
					metadata.EmbeddedMultimedia[j] = multimedia;
				}
			}
			bcemAggregate languageAggregate = aggregate.field("Language");
			if (!languageAggregate.isNull) {
				// Codes are matched exactly and case-sensitively. An unlisted code such as "EN"
				// hits the default and leaves Language at its default value.
				switch (languageAggregate.asString()) {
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
			bcemAggregate wireMnemonicAggregate = aggregate.field("WireMnemonic");
			if (!wireMnemonicAggregate.isNull) {
				metadata.WireMnemonic = wireMnemonicAggregate.asString();
			}
			bcemAggregate bnExclusiveAggregate = aggregate.field("BnExclusive");
			if (!bnExclusiveAggregate.isNull) {
				metadata.BnExclusive = bnExclusiveAggregate.asBool();
			}
			bcemAggregate infoLineAggregate = aggregate.field("InfoLine");
			if (!infoLineAggregate.isNull) {
				metadata.InfoLine = infoLineAggregate.asString();
			}
			bcemAggregate exclAnnotationAggregate = aggregate.field("ExclAnnotation");
			if (!exclAnnotationAggregate.isNull) {
				metadata.ExclAnnotation = exclAnnotationAggregate.asString();
			}
			bcemAggregate columnModeAggregate = aggregate.field("ColumnMode");
			if (!columnModeAggregate.isNull) {
				string columnMode;
				// ColumnModeSpecified is set whenever the field is present, even when the string
				// matches none of the four names and ColumnMode keeps its default.
				if ((columnMode = columnModeAggregate.asString()) != null) {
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
				metadata.ColumnModeSpecified = true;
			}
			bcemAggregate suidAggregate = aggregate.field("Suid");
			if (!suidAggregate.isNull) {
				metadata.Suid = suidAggregate.asString();
			}
			bcemAggregate timeZoneAggregate = aggregate.field("TimeZone");
			if (!timeZoneAggregate.isNull) {
				metadata.TimeZone = timeZoneAggregate.asInt();
				// Setting this flag makes GetTimestampAsString use TimeZone as an index into its
				// zone-name table.
				metadata.TimeZoneSpecified = true;
			}
			return metadata;
		}

		/// <summary>
		/// Reads the embedded XSD as UTF-8, strips the XML declaration the schema parser rejects,
		/// and builds the schema. Any exception is logged and turns into a null return.
		/// </summary>
		public static bdemSchema GetSchema() {
			const string XmlDeclaration = "<?xml version='1.0' encoding='UTF-8'?>";
			try {
				Assembly exec = Assembly.GetExecutingAssembly();
				Stream stream = exec.GetManifestResourceStream("Talrotro.GtkDocumentReader.Schema.newsdoc-1-0.xsd");
				byte[] data = new byte[stream.Length];
				// The buffer is sized from the stream length so the whole resource is read into
				// one array.
				stream.Read(data, 0, (int)stream.Length);
				string text = Encoding.UTF8.GetString(data);

				// Remove not allowed XML declaration (bug in bcem) or NewsDoc meta schema
				if (text.IndexOf(XmlDeclaration) >= 0) {
					// Keeps only the text after the declaration. For example, "<?xml version='1.0'
					// encoding='UTF-8'?><schema/>" becomes "<schema/>". The declaration must match
					// this exact single-quoted form to be removed.
					text = text.Substring(text.IndexOf(XmlDeclaration) + XmlDeclaration.Length);
				}

				return new bdemSchema(text);
			} catch (Exception) {
				Trace.WriteLine("Error while getting schema: Talrotro.GtkDocumentReader.Schema.newsdoc-1-0.xsd", "ERROR");
			}
			// Reached only after the catch, so the caller gets null and _schema stays unset.
			return null;
		}
	}
}
